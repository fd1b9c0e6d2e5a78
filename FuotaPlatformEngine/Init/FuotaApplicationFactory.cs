/*
 * Registers the platform at startup. It creates a credential scope, then a private authenticated
 * application bound to that scope, then an Ingeli-themed endpoint whose email and URL come from
 * FuotaPlatformAppEndpointsConfiguration. The steps run in this order because the application
 * takes the scope object and the endpoint takes the application object.
 */
using FuotaPlatformEngine.Configuration;
using PrirerenStd.Configuration;
using PrirerenStd.Service.Applications;
using PrirerenStd.Service.Rbac;
using PrirerenStd.Service.Rbac.Model;
using PrirerenStdDatabase.Context;

namespace FuotaPlatformEngine.Init;

public class FuotaApplicationFactory : IApplicationFactory
{
    /// <summary>
    /// FuotaDatabaseFactory uses this same id when it creates the admin role and the super admins.
    /// </summary>
    public const string FuotaCredentialScopeId = "6d0b282791e7fa7e3267e35a";
    public const string FuotaPlatformAppId = "fuotaPlatformApp";
    public const string IngeliTheme = "Ingeli";
    private const string _ingeliTag = "ingeli";
    /// <summary>
    /// An interpolated constant; with the values above it evaluates to "fuotaPlatformApp_ingeli".
    /// </summary>
    public const string FuotaPlatformAppIngeliEndpointId = $"{FuotaPlatformAppId}_{_ingeliTag}";

    public void InitializeApplicationContext()
    {
        var fuotaCredentialScope = new CredentialScope(FuotaCredentialScopeId, "Fuota App");
        RbacContext.Instance.AddCredentialScope(fuotaCredentialScope);

        var fuotaPlatformApp = new ApplicationAuthenticated(FuotaPlatformAppId,
            "Fuota Platform App", fuotaCredentialScope, AccessMode.Private);
        ApplicationContext.Instance.AddApplication(fuotaPlatformApp);

        var fuotaPlatformAppEndpoints = ConfigurationProvider.Instance.GetConfiguration<FuotaPlatformAppEndpointsConfiguration>();
        var fuotaPlatformAppIngeliEndpoint = new ApplicationEndpoint(
            FuotaPlatformAppIngeliEndpointId, "Fuota Platform App", IngeliTheme,
            fuotaPlatformAppEndpoints.IngeliEmail, fuotaPlatformAppEndpoints.IngeliUrl, fuotaPlatformApp);
        ApplicationContext.Instance.AddApplicationEndpoint(fuotaPlatformAppIngeliEndpoint);
    }
}
