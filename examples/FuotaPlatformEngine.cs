using FuotaPlatformEngine.Controller;
using FuotaPlatformEngine.Database;
using FuotaPlatformEngine.Models;
using FuotaPlatformEngine.Models.Enums;
using MongoServer;
using NormeVan.Idb;
using PrirerenStdDatabase;
using PrirerenStdDatabase.Context;

namespace Examples
{
    /// <summary>
    /// 001: manual firmware updates queued for devices (arguments, default dev1 dev2), each asked twice; then the
    /// first device's request is started and every device is asked whether an update is in progress. It uses the
    /// MongoDB that PRIREREN_MONGO_HOST names, else starts the MongoDB stand-in here.
    /// </summary>
    public static class FuotaPlatformEngineExample
    {
        public static Task Run(string[] args)
        {
            string[] devices = args.Length > 0 ? args : new[] { "dev1", "dev2" };
            using var server = Environment.GetEnvironmentVariable(IdbFactory.LocalMongoHostVariable) == null ? MongoStandIn.Start(0) : null;
            if (server != null)
                Environment.SetEnvironmentVariable(IdbFactory.LocalMongoHostVariable, server.ConnectionString);
            var scope = IdbFactory.Instance.LocalMongoContext;
            scope.DatabaseName = "FuotaExample";
            IdbContextFactory.Implementation = IdbMongoFactory.Implementation;
            FuotaDatabaseFactory.MapFuotaEntities(scope);
            using var context = IdbContextFactory.Implementation.MakeContext();
            context.DropDatabase(scope);

            var controller = new FuotaController();
            foreach (string device in devices.Concat(devices))
                controller.MakeManualRequest(device);
            foreach (var request in context.QueryCollection<UpdateRequest>().ToList())
                Console.WriteLine($"Queued: {request.DeviceInfos.DisplayName}, {request.UpdateRequestState}, forced {request.ForceStart}, firmware {request.DeviceInfos.FirmwareVersion}");

            context.UpdateOne<UpdateRequest>(v => v.DeviceInfos.Reference == devices[0], new() { [nameof(UpdateRequest.UpdateRequestState)] = UpdateRequestState.InProgress, [nameof(UpdateRequest.StartDate)] = DateTime.UtcNow });
            foreach (string device in devices)
                Console.WriteLine($"Update in progress for {device}: {controller.HasUpdateRequestInProgress(device)}");
            return Task.CompletedTask;
        }
    }
}
