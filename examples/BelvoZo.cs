using BelvoZo.Init;
using BelvoZo.Native;

namespace Examples
{
    /// <summary>
    /// 013: the Quavevio applications registered with their default configuration; the user and pro endpoint lists
    /// with and without hidden endpoints, which application some endpoint ids belong to, and Bluetooth provisioning
    /// parameters for a gateway (argument: its serial number, default GW1) written to JSON and read back.
    /// </summary>
    public static class BelvoZoExample
    {
        public static Task Run(string[] args)
        {
            new QuavevioApplicationFactory().InitializeApplicationContext();
            Console.WriteLine("User app endpoints: " + string.Join(", ", QuavevioApplicationFactory.GetUserAppEndpoints().Select(v => $"{v.Id} {v.Url}")));
            Console.WriteLine("With hidden: " + string.Join(", ", QuavevioApplicationFactory.GetUserAppEndpoints(true).Select(v => v.Id)));
            Console.WriteLine("Pro app endpoints: " + string.Join(", ", QuavevioApplicationFactory.GetProAppEndpointIds()) + "; with hidden: " + string.Join(", ", QuavevioApplicationFactory.GetProAppEndpointIds(true)));
            foreach (string id in new[] { "userApp_cynoLio", "proApp_velviria", "extensionApp_aldaria", "maintainerApp_aldaria", "unknown", "" })
                Console.WriteLine($"'{id}': user app {QuavevioApplicationFactory.IsUserApp(id)}, pro app {QuavevioApplicationFactory.IsProApp(id)}, extension app {QuavevioApplicationFactory.IsExtensionApp(id)}");

            string json = new BluetoothProvisioningParameters { GatewaySerialNumber = args.Length > 0 ? args[0] : "GW1", IsInternetCheckNeeded = true }.ToJsonString();
            var read = BluetoothProvisioningParameters.FromJsonString(json);
            Console.WriteLine($"Bluetooth provisioning: {json} read back as {read.GatewaySerialNumber}, internet check {read.IsInternetCheckNeeded}");
            return Task.CompletedTask;
        }
    }
}
