namespace PrirerenStd.Service.FileStorage.Interfaces
{
    using System.IO;
    using System.Threading.Tasks;

    /// <summary>
    /// Stores files in buckets; the storage info a store returns identifies the file in it.
    /// </summary>
    public interface IFileLoader
    {
        object Upload(string bucketName, string fileName, byte[] bytes);

        Task<object> UploadAsync(string bucketName, string fileName, byte[] bytes);

        object Upload(string bucketName, string fileName, Stream stream);

        Task<object> UploadAsync(string bucketName, string fileName, Stream source);

        byte[] Download(string bucketName, object storageInfos);

        Task<byte[]> DownloadAsync(string bucketName, object storageInfos);
    }

    /// <summary>
    /// Files attached to stored things, with single-use tokens that hand a target to an upload.
    /// </summary>
    public interface IFileService
    {
        Task<byte[]?> Get(IFileTarget file);

        /// <summary>
        /// The file's bytes, or null when missing or not of the expected size.
        /// </summary>
        Task<byte[]?> Get(string bucket, string storageInfo, int size);

        Task<bool> Set(IFileTarget file, Stream data);

        IFileTarget? PopTarget(string token);

        string? PushTarget(IFileTarget target);

        Task<bool> DeleteAsync(IFileTarget file);
    }

    /// <summary>
    /// Where a file goes; Size is the size of the file being stored.
    /// </summary>
    public interface IFileTarget
    {
        long Size { get; }
    }
}
