using FuotaPlatformEngine.Controller;
using FuotaPlatformEngine.Database;
using FuotaPlatformEngine.Models;
using FuotaPlatformEngine.Models.Enums;
using MongoServer;
using NormeVan.Idb;
using PrirerenStdDatabase;
using PrirerenStdDatabase.Context;
using PrirerenStdDatabase.Interfaces;
using Xunit;

namespace BackEnd.Tests.FuotaPlatformEngine
{
    public class FuotaControllerTests
    {
        private static readonly MongoStandIn Server = MongoStandIn.Start(0);

        private readonly FuotaController _controller = new FuotaController();

        private readonly IIdbContext _context;

        public FuotaControllerTests()
        {
            Environment.SetEnvironmentVariable(IdbFactory.LocalMongoHostVariable, Server.ConnectionString);
            var scope = IdbFactory.Instance.LocalMongoContext;
            scope.DatabaseName = "FuotaTests";
            IdbContextFactory.Implementation = IdbMongoFactory.Implementation;
            FuotaDatabaseFactory.MapFuotaEntities(scope);
            this._context = IdbContextFactory.Implementation.MakeContext();
            // Dropping the database here clears requests left by earlier tests, so the counts
            // asserted below begin from zero.
            this._context.DropDatabase(scope);
        }

        [Fact]
        public void ManualRequestIsQueuedOncePerDeviceUntilItEnds()
        {
            // "dev1" appears twice, yet only two requests are expected: a second manual request
            // for a device whose request has no EndDate adds nothing.
            foreach (string device in new[] { "dev1", "dev2", "dev1" })
                this._controller.MakeManualRequest(device);

            var requests = this._context.QueryCollection<UpdateRequest>().ToList();
            Assert.Equal(new[] { "dev1 (Manual)", "dev2 (Manual)" }, requests.Select(r => r.DeviceInfos.DisplayName).Order());
            Assert.All(requests, r => Assert.True(r.ForceStart && r.UpdateRequestState == UpdateRequestState.Standby && r.DeviceInfos.FirmwareVersion == "unknown" && r.EndDate == null));

            // Giving dev1's request an EndDate ends it, so the next manual request for dev1 makes
            // a second document and the count becomes 2.
            this._context.UpdateOne<UpdateRequest>(r => r.DeviceInfos.Reference == "dev1", new() { [nameof(UpdateRequest.EndDate)] = DateTime.UtcNow });
            this._controller.MakeManualRequest("dev1");
            Assert.Equal(2, this._context.QueryCollection<UpdateRequest>().Count(r => r.DeviceInfos.Reference == "dev1"));
        }

        [Theory]
        [InlineData(UpdateRequestState.InProgress, "dev1", true)]
        [InlineData(UpdateRequestState.InProgress, "dev2", false)]
        [InlineData(UpdateRequestState.Standby, "dev1", false)]
        public void UpdateIsInProgressOnlyForTheDeviceWhoseRequestIsInProgress(UpdateRequestState state, string device, bool expected)
        {
            this._controller.MakeManualRequest("dev1");
            this._controller.MakeManualRequest("dev2");
            // Only dev1's state changes while dev2 stays in Standby, so only the InProgress case
            // for dev1 returns true.
            this._context.UpdateOne<UpdateRequest>(r => r.DeviceInfos.Reference == "dev1", new() { [nameof(UpdateRequest.UpdateRequestState)] = state });

            Assert.Equal(expected, this._controller.HasUpdateRequestInProgress(device));
        }
    }
}
