namespace PrirerenStdDatabase.Service.Files
{
    using System.IO;

    using PrirerenStd.Service.FileStorage.Interfaces;
    using PrirerenStd.SystemExt;
    using PrirerenStdDatabase.Entity;

    /// <summary>
    /// What is kept in an entity about a file attached to it.
    /// </summary>
    public class FileMetadata
    {
        public string Name { get; set; }

        public string Extension { get; set; }

        public long Size { get; set; }

        /// <summary>
        /// The file's id in the store, as text.
        /// </summary>
        public string FileId { get; set; }

        /// <summary>
        /// The MD5 of the bytes, lowercase hex.
        /// </summary>
        public string Md5 { get; set; }
    }

    /// <summary>
    /// A file attached to an entity's FileMetadata property. The file is kept in the bucket named after the
    /// entity's type; its metadata is read from the entity's property.
    /// </summary>
    public class EntityFileTarget : IFileTarget
    {
        public EntityFileTarget(IdbEntity target, string targetProperty)
        {
            this.Target = target;
            this.TargetProperty = targetProperty;
            this.Size = this.CurrentMetadata?.Size ?? 0;
            this.OriginalFileName = this.CurrentMetadata == null ? string.Empty : $"{this.CurrentMetadata.Name}.{this.CurrentMetadata.Extension}";
        }

        public IdbEntity Target { get; }

        public string TargetProperty { get; }

        /// <summary>
        /// The metadata the target's property holds, null when no file is attached.
        /// </summary>
        public FileMetadata? CurrentMetadata => this.Target.GetType().GetProperty(this.TargetProperty)?.GetValue(this.Target) as FileMetadata;

        public string StorageBucket => this.Target.GetType().ReadableName();

        /// <summary>
        /// The name the file is stored under: the entity's id and property.
        /// </summary>
        public string FileName => $"{this.Target.Id}.{this.TargetProperty}";

        /// <summary>
        /// The name the file had where it came from, e.g. "report.pdf".
        /// </summary>
        public string OriginalFileName { get; set; }

        public string Extension => Path.GetExtension(this.OriginalFileName).TrimStart('.');

        public long Size { get; set; }
    }
}
