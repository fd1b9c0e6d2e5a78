/*
 * Stores entity file contents in MongoDB GridFS and records them on the owning entity. Set buffers
 * the stream, uploads it, deletes the previously stored file and writes a FileMetadata into the
 * entity's property. Get downloads using the metadata held by the target and falls back to
 * reloading the entity from the database. Both build their generic context calls by reflection
 * because the entity type is only known at run time. PushTarget and PopTarget pass targets between
 * calls through one-time tokens kept in this instance.
 */
using PrirerenStd.Service.FileStorage.Interfaces;
using PrirerenStd.SystemExt;
using PrirerenStdDatabase.Context;
using PrirerenStdDatabase.Entity;
using PrirerenStdDatabase.Interfaces;
using PrirerenStdDatabase.Service.Files;
using MongoDB.Bson;
using System.Reflection;
using System.Security.Cryptography;

namespace NormeVan.Service.Files
{
    /// <summary>
    /// IFileService implementation to use with MongoDB
    /// </summary>
    public class FileService : IFileService
    {
        private readonly FileStorageHelper _fileStorage;
        /// <summary>
        /// Pending targets keyed by token; every access locks this dictionary, and a token only
        /// resolves on the instance that issued it.
        /// </summary>
        private readonly Dictionary<string, EntityFileTarget> _targets = [];

        public FileService()
        {
            _fileStorage = new FileStorageHelper();
        }

        public async Task<byte[]?> Get(IFileTarget file)
        {
            if (file is not EntityFileTarget target)
            {
                throw new ArgumentException($"file must be an EntityFileTarget");
            }

            // With no metadata there is no stored file. Otherwise the next step downloads using
            // the id held by the target; any failure there, including a malformed FileId, is
            // swallowed and the entity is reloaded from the database instead.
            if (target.CurrentMetadata == null) { return null; }

            // try for entity seter datas
            try { return await _fileStorage.DownloadAsync(target.StorageBucket, ObjectId.Parse(target.CurrentMetadata.FileId)); }
            catch { }

            // try from the entity property

            var typeOfTarget = target.Target.GetType();

            // Selects FilterCollection<T>(string, object) for the target's runtime type.
            var filterMethodInfo = typeof(IIdbContext).GetMethods(BindingFlags.Public | BindingFlags.Instance).First(v => v.Name == "FilterCollection" && v.GetParameters().Length == 2 && v.GetParameters()[0].ParameterType == typeof(string) && v.GetParameters()[1].ParameterType == typeof(object)).MakeGenericMethod(typeOfTarget);

            using var context = IdbContextFactory.Implementation.MakeContext();
            
            // FirstOrDefault with one parameter is the overload without a predicate; it is applied
            // to the filtered query to get the entity or null.
            var firstOrDefaultExtensionMethodInfo = typeof(Queryable)
                .GetMethods(BindingFlags.Public | BindingFlags.Static)
                .FirstOrDefault(v => v.Name == "FirstOrDefault" && v.GetParameters().Length == 1)!;

            // Filters on "Id" equal to the target entity's id; if no entity matches, the method
            // returns null below.
            var filterResult = filterMethodInfo.Invoke(context, ["Id", target.Target.Id]);

            var result = TypeExt.InvokeGeneric<IdbEntity>(firstOrDefaultExtensionMethodInfo, null, typeOfTarget, [filterResult]);

            if (result == null)
            {
                return null;
            }

            // Rebuilt from the reloaded entity so the property's metadata is read from the
            // database; errors from this second download propagate to the caller.
            var dbEntityFile = new EntityFileTarget(result, target.TargetProperty);

            if (dbEntityFile.CurrentMetadata == null) { return null; }

            return await _fileStorage.DownloadAsync(dbEntityFile.StorageBucket, ObjectId.Parse(dbEntityFile.CurrentMetadata.FileId));
        }

        public async Task<byte[]?> Get(string bucket, string storageInfo, int size)
        {
            // Returns null when storageInfo is not an ObjectId, when the download fails, or when
            // the byte count differs from size, for example size 2048 for a stored 2000-byte file.
            if (!ObjectId.TryParse(storageInfo, out var objectId)) { return null; }
            try
            {
                var data = await _fileStorage.DownloadAsync(bucket, objectId);
                return data.Length == size ? data : null;
            }
            catch
            {
                return null;
            }
        }

        public async Task<bool> Set(IFileTarget file, Stream data)
        {
            if (file is not EntityFileTarget target)
            {
                throw new ArgumentException("file must be an EntityFileTarget");
            }

            // First, save data into the file

            var fileData = new byte[data.Length - data.Position];
            // ReadAsync may return fewer bytes than asked, so reading loops until the rest of the
            // stream is buffered or it ends early; the stream must be seekable for Length.
            var totalRead = 0;
            var read = -1;
            while (fileData.Length > totalRead && read != 0)
            {
                totalRead += read = await data.ReadAsync(fileData, totalRead, fileData.Length - totalRead);
            }
            // Trims the buffer when the stream ended before Length bytes were read; a stream
            // already at its end gives an empty file.
            Array.Resize(ref fileData, totalRead);

            var fileId = (await _fileStorage.UploadAsync(target.StorageBucket, target.FileName, fileData)).ToString();

            // Name keeps the text before the first dot, so "report.v2.pdf" gives "report". Size
            // comes from file.Size rather than from the bytes read, and Md5 is the 32-character
            // lowercase hex digest of the uploaded bytes.
            var metadata = new FileMetadata()
            {
                Name = target.OriginalFileName.Split('.').FirstOrDefault()!,
                Extension = target.Extension,
                Size = file.Size,
                FileId = fileId,
                Md5 = string.Concat(MD5.HashData(fileData).Select((byte x) => $"{x:X2}")).ToLower()
            };

            // Update target entity

            await DeleteAsync(file);

            // The DeleteAsync call above removes the file named by the target's current metadata
            // only after the upload has succeeded, so a failed upload leaves that file in place;
            // its result is not checked.
            using var context = IdbContextFactory.Implementation.MakeContext();

            // Invokes Update<T>(id, property name, value) for the entity's runtime type to write
            // the metadata into the target property; the method then returns true, and any failure
            // surfaces as an exception.
            var method = typeof(IIdbContext).GetMethods(BindingFlags.Instance | BindingFlags.Public).First(v => v.Name == "Update" && v.GetParameters().Length == 3 && v.GetParameters()[0].ParameterType == typeof(string) && v.GetParameters()[1].ParameterType == typeof(string) && v.GetParameters()[2].ParameterType == typeof(object))
                .MakeGenericMethod(target.Target.GetType());
            method.Invoke(context, [target.Target.Id, target.TargetProperty, metadata]);

            return true;
        }

        /// <summary>
        /// Tokens are single use: the target is removed as it is read, so popping the same token
        /// again returns null, as does a null or unknown token.
        /// </summary>
        public IFileTarget? PopTarget(string token)
        {
            if (token == null) { return null; }
            EntityFileTarget? entityFile;
            lock (_targets)
            {
                if (!_targets.TryGetValue(token, out entityFile)) { return null; }
                _targets.Remove(token);
            }
            return entityFile;
        }

        public string? PushTarget(IFileTarget target)
        {
            // Generate token

            if (target is not EntityFileTarget entityTarget) { return null; }
            // A fresh ObjectId string makes each token distinct; targets that are not entity
            // targets get no token.
            var token = ObjectId.GenerateNewId().ToString();
            lock (_targets)
            {
                _targets[token] = entityTarget;
            }
            return token;
        }

        public async Task<bool> DeleteAsync(IFileTarget file)
        {
            if (file is not EntityFileTarget target)
            {
                throw new ArgumentException("file must be an EntityFileTarget");
            }

            // Returns true when there is no metadata or the delete succeeds, and false only when
            // GridFS reports the file missing; other errors, such as a malformed FileId,
            // propagate.
            if (target.CurrentMetadata != null)
            {
                try { await _fileStorage.DeleteAsync(target.StorageBucket, ObjectId.Parse(target.CurrentMetadata.FileId)); }
                catch (MongoDB.Driver.GridFS.GridFSFileNotFoundException) { return false; }
            }

            return true;
        }
    }
}
