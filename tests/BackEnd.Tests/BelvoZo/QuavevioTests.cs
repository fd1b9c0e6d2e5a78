using BelvoZo.Features;
using BelvoZo.Init;
using BelvoZo.Native;
using PrirerenStd.Service.Applications;
using PrirerenStd.Service.Rbac;
using Xunit;

namespace BackEnd.Tests.BelvoZo
{
    public class QuavevioTests
    {
        public QuavevioTests()
        {
            // Runs before every test, so each starts from the initialized application context.
            new QuavevioApplicationFactory().InitializeApplicationContext();
        }

        [Fact]
        public void ApplicationsAreRegisteredWithTheirScopesAndEndpoints()
        {
            // Order matters here; passing true adds more endpoints after the default ones.
            Assert.Equal(new[] { "userApp_aldaria", "userApp_lorbemexConnect", "userApp_velviria" }, QuavevioApplicationFactory.GetUserAppEndpoints().Select(e => e.Id));
            Assert.Equal(new[] { "userApp_aldaria", "userApp_lorbemexConnect", "userApp_velviria", "userApp_cynoLio", "userApp_norvera", "userApp_sollefen" }, QuavevioApplicationFactory.GetUserAppEndpoints(true).Select(e => e.Id));
            Assert.Equal(new[] { "proApp_aldaria", "proApp_lorbemexConnect" }, QuavevioApplicationFactory.GetProAppEndpointIds());
            Assert.Equal(new[] { "proApp_aldaria", "proApp_lorbemexConnect", "proApp_norvera", "proApp_velviria", "proApp_sollefen" }, QuavevioApplicationFactory.GetProAppEndpointIds(true));

            var lorbemex = ApplicationContext.Instance.GetApplicationEndpoint(QuavevioApplicationFactory.UserAppLorbemexConnectEndpointId)!;
            Assert.Equal(("https://localhost:5001", "auto@sender.example", "LorbemexConnect"), (lorbemex.Url, lorbemex.Email, lorbemex.Theme));
            var factory = new QuavevioApplicationFactory();
            var maintainer = Assert.IsType<ApplicationAuthenticated>(factory.MaintainerApplication);
            Assert.Same(ApplicationAccessFeature.AccessMaintainerApp, maintainer.AccessFeature);
            Assert.False(maintainer.CredentialScope.AllowPublicRegister);
            Assert.True(QuavevioApplicationFactory.UserAppCredentialScope.AllowPublicRegister);
            // Unlike the maintainer application, the user application has no access feature.
            Assert.Null(Assert.IsType<ApplicationAuthenticated>(factory.UserApplication).AccessFeature);
            Assert.NotNull(ApplicationContext.Instance.GetApplication("fuotaPlatformApp"));
        }

        [Theory]
        [InlineData("userApp_cynoLio", true, false, false)]
        [InlineData("proApp_velviria", false, true, false)]
        [InlineData("extensionApp_solderio", false, false, true)]
        [InlineData("maintainerApp_aldaria", false, false, false)]
        [InlineData("", false, false, false)]
        public void EndpointIdsAreClassified(string? id, bool userApp, bool proApp, bool extensionApp)
        {
            Assert.Equal((userApp, proApp, extensionApp), (QuavevioApplicationFactory.IsUserApp(id), QuavevioApplicationFactory.IsProApp(id), QuavevioApplicationFactory.IsExtensionApp(id!)));
        }

        [Fact]
        public void RegistrationNeedsTheScopeBeforeTheApplicationAndTheApplicationBeforeTheEndpoint()
        {
            var scope = new CredentialScope("unregisteredScope", "Unregistered");
            // The scope was never registered, so adding the application throws.
            Assert.Throws<InvalidOperationException>(() => ApplicationContext.Instance.AddApplication(new ApplicationAuthenticated("unregisteredApp", "App", scope, AccessMode.User)));
            var application = new Application("unregisteredApp", "App", AccessMode.User);
            // The application was never added, so the endpoint is refused and none is stored.
            Assert.Throws<InvalidOperationException>(() => ApplicationContext.Instance.AddApplicationEndpoint(new ApplicationEndpoint("unregisteredApp_x", "X", "X", "x@x.example", "https://x.example", application)));
            Assert.Null(ApplicationContext.Instance.GetApplicationEndpoint("unregisteredApp_x"));
        }

        [Fact]
        public void BluetoothProvisioningParametersRoundTrip()
        {
            string json = new BluetoothProvisioningParameters { GatewaySerialNumber = "GW1", IsInternetCheckNeeded = true }.ToJsonString();

            // Names are those of the properties, in declaration order.
            Assert.Equal("{\"GatewaySerialNumber\":\"GW1\",\"IsInternetCheckNeeded\":true}", json);
            var read = BluetoothProvisioningParameters.FromJsonString(json);
            Assert.Equal(("GW1", true), (read.GatewaySerialNumber, read.IsInternetCheckNeeded));
        }
    }
}
