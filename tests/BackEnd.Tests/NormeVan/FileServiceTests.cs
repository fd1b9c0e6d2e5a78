/*
 * Exercises FileService with the test Mongo context. Set streams bytes into storage and writes
 * FileMetadata onto the entity's File property. Get reads the bytes back through an entity target
 * or by bucket, id and expected length, and DeleteAsync removes them. The second test shows that a
 * new Set replaces the stored file.
 */
using NormeVan.Service.Files;
using PrirerenStdDatabase.Entity;
using PrirerenStdDatabase.Service.Files;
using Xunit;

namespace BackEnd.Tests.NormeVan
{
    public class FileServiceTests
    {
        [Fact]
        public async Task FileIsAttachedReadAndDeleted()
        {
            using var context = NormeVanStore.Context();
            var gadget = new Gadget { Name = "with-file" };
            context.Insert(gadget);
            var files = new FileService();

            // A token can be popped once: PopTarget returns the target, then null.
            string token = files.PushTarget(new EntityFileTarget(gadget, nameof(Gadget.File)) { OriginalFileName = "report.v1.pdf" })!;
            var target = Assert.IsType<EntityFileTarget>(files.PopTarget(token));
            Assert.Null(files.PopTarget(token));

            var bytes = new byte[300_000];
            new Random(4).NextBytes(bytes);
            target.Size = bytes.Length;
            Assert.True(await files.Set(target, new MemoryStream(bytes)));
            var metadata = context.FilterCollection<Gadget>(nameof(IdbEntity.Id), gadget.Id).Single().File!;
            // For "report.v1.pdf" the stored Name is "report" and the Extension "pdf"; the file id
            // has 24 characters.
            Assert.Equal(("report", "pdf", 300_000L, 24), (metadata.Name, metadata.Extension, metadata.Size, metadata.FileId.Length));
            Assert.Equal(Convert.ToHexStringLower(System.Security.Cryptography.MD5.HashData(bytes)), metadata.Md5);

            // Re-reading the entity gives a target that carries the stored File metadata.
            var stored = new EntityFileTarget(context.FilterCollection<Gadget>(nameof(IdbEntity.Id), gadget.Id).Single(), nameof(Gadget.File));
            Assert.Equal(bytes, await files.Get(stored));
            Assert.Equal(bytes, await files.Get(stored.StorageBucket, metadata.FileId, bytes.Length));
            // A length other than the stored size, or an unknown id, yields null rather than
            // throwing.
            Assert.Null(await files.Get(stored.StorageBucket, metadata.FileId, bytes.Length - 1));
            Assert.Null(await files.Get(stored.StorageBucket, "not-an-id", bytes.Length));

            // Deleting succeeds once; the second call returns false, and the id no longer reads.
            Assert.True(await files.DeleteAsync(stored));
            Assert.False(await files.DeleteAsync(stored));
            Assert.Null(await files.Get(stored.StorageBucket, metadata.FileId, bytes.Length));
        }

        [Fact]
        public async Task SettingAgainReplacesTheStoredFile()
        {
            using var context = NormeVanStore.Context();
            var gadget = new Gadget { Name = "replaced" };
            context.Insert(gadget);
            var files = new FileService();
            await files.Set(new EntityFileTarget(gadget, nameof(Gadget.File)) { OriginalFileName = "a.txt", Size = 1 }, new MemoryStream(new byte[] { 1 }));
            var first = context.FilterCollection<Gadget>(nameof(IdbEntity.Id), gadget.Id).Single();

            await files.Set(new EntityFileTarget(first, nameof(Gadget.File)) { OriginalFileName = "b.txt", Size = 2 }, new MemoryStream(new byte[] { 2, 3 }));
            var second = new EntityFileTarget(context.FilterCollection<Gadget>(nameof(IdbEntity.Id), gadget.Id).Single(), nameof(Gadget.File));
            // The first upload's FileId no longer reads back, so replacing the file removed the
            // old one.
            Assert.Null(await files.Get(second.StorageBucket, first.File!.FileId, 1));
            Assert.Equal(new byte[] { 2, 3 }, await files.Get(second));
            Assert.True(await files.DeleteAsync(new EntityFileTarget(new Gadget(), nameof(Gadget.File))));

            // With Position 1 and Size 2, Set reads from the current position and stores only 5
            // and 6.
            var rest = new MemoryStream(new byte[] { 4, 5, 6 }) { Position = 1 };
            // The ten second limit turns a Set that blocks on the stream into a failure rather
            // than a hang.
            Assert.True(await Task.Run(() => files.Set(new EntityFileTarget(second.Target, nameof(Gadget.File)) { OriginalFileName = "c.txt", Size = 2 }, rest)).WaitAsync(TimeSpan.FromSeconds(10)));
            Assert.Equal(new byte[] { 5, 6 }, await files.Get(new EntityFileTarget(context.FilterCollection<Gadget>(nameof(IdbEntity.Id), gadget.Id).Single(), nameof(Gadget.File))));
        }
    }
}
