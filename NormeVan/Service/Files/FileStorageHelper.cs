/*
 * Wraps GridFS uploads, downloads and deletes behind IFileLoader. Each call resolves its bucket
 * through GetBucket, which maps the logical bucket name to a stored bucket name and a scope before
 * opening the scoped database. Uploads return the new file's ObjectId boxed as object, and the
 * overloads that take object storage info accept only such an ObjectId.
 */
using PrirerenStd.Service.FileStorage.Interfaces;
using PrirerenStdDatabase.Context;
using PrirerenStdDatabase.Mapping;
using NormeVan.Idb;
using MongoDB.Bson;
using MongoDB.Driver;
using MongoDB.Driver.GridFS;

namespace NormeVan.Service.Files
{
    public class FileStorageHelper : IFileLoader
    {
        public object Upload(string bucketName, string fileName, byte[] bytes)
        {
            return GetBucket(bucketName).UploadFromBytes(fileName, bytes);
        }

        public async Task<object> UploadAsync(string bucketName, string fileName, byte[] bytes)
        {
            return await GetBucket(bucketName).UploadFromBytesAsync(fileName, bytes);
        }

        public object Upload(string bucketName, string fileName, Stream stream)
        {
            return GetBucket(bucketName).UploadFromStream(fileName, stream);
        }

        public async Task<object> UploadAsync(string bucketName, string fileName, Stream source)
        {
            return await GetBucket(bucketName).UploadFromStreamAsync(fileName, source);
        }

        public byte[] Download(string bucketName, string fileName)
        {
            // Downloads by name rely on the GridFS default, which picks the newest revision when
            // several files share the name.
            return GetBucket(bucketName).DownloadAsBytesByName(fileName);
        }

        public async Task<byte[]> DownloadAsync(string bucketName, string fileName)
        {
            return await GetBucket(bucketName).DownloadAsBytesByNameAsync(fileName);
        }

        public async Task<byte[]> DownloadAsync(string bucketName, ObjectId fileId)
        {
            return await GetBucket(bucketName).DownloadAsBytesAsync(fileId);
        }

        public byte[] Download(string bucketName, object storageInfos)
        {
            var storageInfoAsObjectId = GetStorageInfos(storageInfos);

            return GetBucket(bucketName).DownloadAsBytes(storageInfoAsObjectId);
        }

        public async Task<byte[]> DownloadAsync(string bucketName, object storageInfos)
        {
            var storageInfoAsObjectId = GetStorageInfos(storageInfos);
            return await GetBucket(bucketName).DownloadAsBytesAsync(storageInfoAsObjectId);
        }

        public void Download(string bucketName, string fileName, Stream destination)
        {
            GetBucket(bucketName).DownloadToStreamByName(fileName, destination);
        }

        public async Task DownloadAsync(string bucketName, string fileName, Stream destination)
        {
            await GetBucket(bucketName).DownloadToStreamByNameAsync(fileName, destination);
        }

        public void Download(string bucketName, object storageInfos, Stream destination)
        {
            var storageInfoAsObjectId = GetStorageInfos(storageInfos);

            GetBucket(bucketName).DownloadToStream(storageInfoAsObjectId, destination);
        }

        public async Task DownloadAsync(string bucketName, object storageInfos, Stream destination)
        {
            var storageInfoAsObjectId = GetStorageInfos(storageInfos);
            await GetBucket(bucketName).DownloadToStreamAsync(storageInfoAsObjectId, destination);
        }

        public async Task DeleteAsync(string bucketName, ObjectId fileId)
        {
            // GridFS throws GridFSFileNotFoundException when no file has this id, and
            // FileService.DeleteAsync turns that into false.
            await GetBucket(bucketName).DeleteAsync(fileId);
        }

        private GridFSBucket GetBucket(string bucketName)
        {
            // The cast requires the factory to produce the MongoDB context; any other
            // implementation throws InvalidCastException.
            using var context = (IdbContextMongoDb)IdbContextFactory.Implementation.MakeContext();

            // Find corresponding scope
            var mapping = IdbMapper.Instance.GetCollectionMap(bucketName);

            // Inject bucketName depending on the scope
            bucketName = mapping.Item1;

            // The collection map replaces the caller's logical name with the stored bucket name
            // (Item1) and gives the scope (Item2) whose database holds it. A new GridFSBucket is
            // built on every call.
            var db = context.GetConnection(mapping.Item2); // Utilise le scope
            return new GridFSBucket(db, new GridFSBucketOptions() { BucketName = bucketName });
        }

        /// <summary>
        /// Accepts only a boxed ObjectId, so a string id must be parsed by the caller first;
        /// anything else raises an ArgumentException that names the received type.
        /// </summary>
        private ObjectId GetStorageInfos(object storageInfos)
        {
            ObjectId storageInfoAsObjectId;
            if (storageInfos is ObjectId objectId)
            {
                storageInfoAsObjectId = objectId;
            }
            else
            {
                throw new ArgumentException($"Impossible de télécharger le fichier, le type du paramètre {nameof(storageInfos)} n'est pas géré ({storageInfos.GetType().FullName})");
            }

            return storageInfoAsObjectId;
        }
    }
}
