/*
 * Registers credential scopes, applications and per-brand endpoints in the shared RbacContext and
 * ApplicationContext singletons, and offers lookups over them. InitializeApplicationContext runs
 * two other factories first. It then builds three credential scopes and six applications that use
 * them. Last, it builds nineteen endpoints, each tied to one application and taking its e-mail and
 * URL from a per-app configuration class. The properties and the Get helpers cache nothing: they
 * query the singletons by the constant ids on every call, so they depend on
 * InitializeApplicationContext having registered those ids. IsUserApp and IsProApp check an exact
 * endpoint id against those lookups, and IsExtensionApp checks it against a fixed list.
 */
namespace BelvoZo.Init;

using System;
using System.Collections.Generic;
using System.Linq;
using PrirerenStd.Configuration;
using PrirerenStd.Service.Applications;
using PrirerenStd.Service.Rbac;
using PrirerenStd.Service.Rbac.Model;
using PrirerenStdDatabase.Context;
using BelvoZo.Configuration;
using BelvoZo.Features;

public class QuavevioApplicationFactory : IApplicationFactory
{
    /// <summary>
    /// Lower-case brand tags that match the text after the underscore in the endpoint ids below,
    /// e.g. aldaria in userApp_aldaria.
    /// </summary>
    private const string _aldariaTag = "aldaria";
    private const string _lorbemexConnectTag = "lorbemexConnect";
    private const string _solderioTag = "solderio";
    private const string _solleFenTag = "sollefen";
    private const string _norveraTag = "norvera";
    private const string _velviriaTag = "velviria";
    private const string _cynoLioTag = "cynoLio";

    /// <summary>
    /// Theme names passed as the theme argument of each endpoint; one theme can serve several
    /// endpoints, e.g. AldariaTheme is used by the maintainer, pro, user, simulator and extension
    /// Aldaria endpoints.
    /// </summary>
    public const string AldariaTheme = "Aldaria";
    public const string LorbemexConnectTheme = "LorbemexConnect";
    public const string LorbemexConnectMaintainerTheme = "LorbemexConnectMaintainer";
    public const string SolderioTheme = "Solderio";
    public const string SolderioMaintainerTheme = "SolderioMaintainer";
    public const string SolleFenTheme = "Sollefen";
    public const string NorveraTheme = "Norvera";
    public const string VelviriaTheme = "Velviria";
    public const string CynoLioTheme = "CynoLio";

    /// <summary>
    /// These ids are used both when the scopes are created and when the static properties below
    /// look them up, so the two stay tied to one constant.
    /// </summary>
    public const string ProfessionalCredentialScopeId = "605cb45b1e0b3372bfcac519";
    public const string UserAppCredentialScopeId = "603a0d4104f430b9cdf68f72";
    public const string SimulatorCredentialScopeId = "60305523f0258b2f4bf32487";

    public const string MaintainerAppId = "maintainerApp";
    public const string ProAppId = "proApp";
    public const string UserAppId = "userApp";
    public const string SimulatorAppId = "simulatorApp";
    public const string HeatPumpAppId = "heatPumpApp";
    public const string ExtensionAppId = "extensionApp";

    /// <summary>
    /// Each endpoint id is written out as its app id, an underscore and a brand tag; they are
    /// literals, so changing an app id does not change its endpoint ids.
    /// </summary>
    public const string MaintainerAldariaEndpointId = "maintainerApp_aldaria";
    public const string MaintainerLorbemexConnectEndpointId = "maintainerApp_lorbemexConnect";
    public const string MaintainerSolderioEndpointId = "maintainerApp_solderio";
    public const string MaintainerNorveraEndpointId = "maintainerApp_norvera";

    public const string ProAppAldariaEndpointId = "proApp_aldaria";
    public const string ProAppLorbemexConnectEndpointId = "proApp_lorbemexConnect";
    public const string ProAppSollefenEndpointId = "proApp_sollefen";
    public const string ProAppVelviriaEndpointId = "proApp_velviria";
    public const string ProAppNorveraEndpointId = "proApp_norvera";

    public const string UserAppAldariaEndpointId = "userApp_aldaria";
    public const string UserAppLorbemexConnectEndpointId = "userApp_lorbemexConnect";
    public const string UserAppSolleFenEndpointId = "userApp_sollefen";
    public const string UserAppNorveraEndpointId = "userApp_norvera";
    public const string UserAppVelviriaEndpointId = "userApp_velviria";
    public const string UserAppCynoLioEndpointId = "userApp_cynoLio";

    public const string SimulatorAldariaEndpointId = "simulatorApp_aldaria";

    public const string HeatPumpAppDefaultEndpointId = "heatPumpApp_default";

    public const string ExtensionAppAldariaEndpointId = "extensionApp_aldaria";
    public const string ExtensionAppSolderioEndpointId = "extensionApp_solderio";

    /// <summary>
    /// These flags go into the CredentialScope constructors; of the three scopes, only the user
    /// app's is created with public registration set to true.
    /// </summary>
    public const bool ProfessionalAppAllowPublicRegister = false;
    public const bool UserAppAllowPublicRegister = true;
    public const bool SimulatorAppAllowPublicRegister = false;

    /// <summary>
    /// Each read looks the scope up by id again; nothing is cached, so the result is whatever
    /// RbacContext holds at that moment.
    /// </summary>
    public static CredentialScope ProfessionalCredentialScope
        => RbacContext.Instance.GetCredentialScope(ProfessionalCredentialScopeId);

    public static CredentialScope UserAppCredentialScope
        => RbacContext.Instance.GetCredentialScope(UserAppCredentialScopeId);

    public static CredentialScope SimulatorAppCredentialScope
        => RbacContext.Instance.GetCredentialScope(SimulatorCredentialScopeId);

    /// <summary>
    /// Like the scope properties, these look the application up by its constant id on every access.
    /// </summary>
    public Application MaintainerApplication => ApplicationContext.Instance.GetApplication(MaintainerAppId);

    public Application ProApplication => ApplicationContext.Instance.GetApplication(ProAppId);

    public Application UserApplication => ApplicationContext.Instance.GetApplication(UserAppId);

    public Application SimulatorApplication => ApplicationContext.Instance.GetApplication(SimulatorAppId);

    public Application HeatPumpApplication => ApplicationContext.Instance.GetApplication(HeatPumpAppId);

    /// <summary>
    /// Creates new objects on each call, in a fixed sequence: scopes, applications, configuration,
    /// endpoints, then endpoint registration; the endpoint and application objects must exist
    /// before they are passed to the constructors that use them.
    /// </summary>
    public void InitializeApplicationContext()
    {
        // The Supervisor and Fuota factories initialize first, before this factory adds its own
        // scopes and applications to the same contexts.
        new CloudEngine.Init.SupervisorApplicationFactory().InitializeApplicationContext();
        new FuotaPlatformEngine.Init.FuotaApplicationFactory().InitializeApplicationContext();

        // Add Credential Scopes and Applications.
        var professionalCredentialScope = new CredentialScope(ProfessionalCredentialScopeId, "MaintainerApp", ProfessionalAppAllowPublicRegister);
        var userAppCredentialScope = new CredentialScope(UserAppCredentialScopeId, "UserApp", UserAppAllowPublicRegister);
        var simulatorCredentialScope = new CredentialScope(SimulatorCredentialScopeId, "SimulatorApp", SimulatorAppAllowPublicRegister);

        // The same scope instances registered here are passed into the applications below, so an
        // application and RbacContext refer to one object per scope.
        RbacContext.Instance.AddCredentialScope(professionalCredentialScope);
        RbacContext.Instance.AddCredentialScope(userAppCredentialScope);
        RbacContext.Instance.AddCredentialScope(simulatorCredentialScope);

        // Maintainer and pro apps share the professional credential scope; they differ by access
        // mode and by the ApplicationAccessFeature each requires.
        var maintainerApp = new ApplicationAuthenticated(
            MaintainerAppId,
            "Maintainer",
            professionalCredentialScope,
            AccessMode.User,
            ApplicationAccessFeature.AccessMaintainerApp
        );

        var proApp = new ApplicationAuthenticated(
            ProAppId,
            "ProApp",
            professionalCredentialScope,
            AccessMode.Debug,
            ApplicationAccessFeature.AccessProApp);

        // The user and simulator apps each have their own credential scope and are given no access
        // feature.
        var userApp = new ApplicationAuthenticated(
            UserAppId,
            "UserApp",
            userAppCredentialScope,
            AccessMode.Debug);

        var simulatorApp = new ApplicationAuthenticated(
            SimulatorAppId,
            "Simulator",
            simulatorCredentialScope,
            AccessMode.User);

        // Heat pump and extension apps are plain Application objects, built without any credential
        // scope.
        var heatPumpApp = new Application(
            HeatPumpAppId,
            "HeatPumpApp",
            AccessMode.User);

        var extensionApp = new Application(
            ExtensionAppId,
            "ExtensionApp",
            AccessMode.User);

        // Every application is registered here, before any endpoint, so each endpoint's
        // application is already in the context when the endpoint is added at the end.
        ApplicationContext.Instance.AddApplication(maintainerApp);
        ApplicationContext.Instance.AddApplication(proApp);
        ApplicationContext.Instance.AddApplication(userApp);
        ApplicationContext.Instance.AddApplication(simulatorApp);
        ApplicationContext.Instance.AddApplication(heatPumpApp);
        ApplicationContext.Instance.AddApplication(extensionApp);

        // Each configuration class supplies the per-brand e-mail and URL read by the endpoints of
        // one application.
        var maintainerConfig = ConfigurationProvider.Instance.GetConfiguration<MaintainerAppEndpointsConfiguration>();
        var proAppConfig = ConfigurationProvider.Instance.GetConfiguration<ProAppEndpointsConfiguration>();
        var userAppConfig = ConfigurationProvider.Instance.GetConfiguration<UserAppEndpointsConfiguration>();
        var simulatorConfig = ConfigurationProvider.Instance.GetConfiguration<SimulatorAppEndpointsConfiguration>();
        var heatpumpConfig = ConfigurationProvider.Instance.GetConfiguration<HeatpumpAppEndpointsConfiguration>();
        var extensionConfig = ConfigurationProvider.Instance.GetConfiguration<ExtensionAppEndpointsConfiguration>();

        // Add Application EndPoints for MaintainerApp
        var maintainerAldaria = new ApplicationEndpoint(
            MaintainerAldariaEndpointId,
            "Aldaria Maintainer App",
            AldariaTheme,
            maintainerConfig.LorbemexConnectEmail,
            maintainerConfig.AldariaUrl,
            maintainerApp);

        var maintainerLorbemex = new ApplicationEndpoint(
            MaintainerLorbemexConnectEndpointId,
            "Lorbemex Connect Maintainer App",
            LorbemexConnectMaintainerTheme,
            maintainerConfig.LorbemexConnectEmail,
            maintainerConfig.LorbemexConnectUrl,
            maintainerApp);

            // Solderio also reuses LorbemexConnectEmail; only Norvera has its own maintainer
            // e-mail.
            var maintainerSolderio = new ApplicationEndpoint(
            MaintainerSolderioEndpointId,
            "SOLDERIO Maintainer App",
            SolderioMaintainerTheme,
            maintainerConfig.LorbemexConnectEmail,
            maintainerConfig.SolderioUrl,
            maintainerApp);

        // Unlike the LorbemexConnect and Solderio maintainer endpoints, which use maintainer
        // themes, the Norvera maintainer endpoint uses the same NorveraTheme as the pro and user
        // Norvera endpoints.
        var maintainerNorvera = new ApplicationEndpoint(
            MaintainerNorveraEndpointId,
            "Norvera Maintainer App",
            NorveraTheme,
            maintainerConfig.NorveraEmail,
            maintainerConfig.NorveraUrl,
            maintainerApp);


        // Add Application EndPoints for ProApp
        var proAppAldaria = new ApplicationEndpoint(
            ProAppAldariaEndpointId,
            "Aldaria Pro App",
            AldariaTheme,
            proAppConfig.AldariaEmail,
            proAppConfig.AldariaUrl,
            proApp);

        // The order endpoints are built in here does not set the order callers see;
        // GetProAppEndpoints lists them in its own order.
        var proAppNorvera = new ApplicationEndpoint(
            ProAppNorveraEndpointId,
            "Norvera Pro App",
            NorveraTheme,
            proAppConfig.NorveraEmail,
            proAppConfig.NorveraUrl,
            proApp);

        var proAppLorbemex = new ApplicationEndpoint(
            ProAppLorbemexConnectEndpointId,
            "Lorbemex Connect Pro App",
            LorbemexConnectTheme,
            proAppConfig.LorbemexConnectEmail,
            proAppConfig.LorbemexConnectUrl,
            proApp);

        var proAppSollefen = new ApplicationEndpoint(
            ProAppSollefenEndpointId,
            "Sollefen Pro App",
            SolleFenTheme,
            proAppConfig.SolleFenEmail,
            proAppConfig.SolleFenUrl,
            proApp);

        var proAppVelviria = new ApplicationEndpoint(
            ProAppVelviriaEndpointId,
            "Velviria Pro App",
            VelviriaTheme,
            proAppConfig.VelviriaEmail,
            proAppConfig.VelviriaUrl,
            proApp);

        // Add Application EndPoints for UserApp.
        var userAppAldaria = new ApplicationEndpoint(
            UserAppAldariaEndpointId,
            "Aldaria User App",
            AldariaTheme,
            userAppConfig.AldariaEmail,
            userAppConfig.AldariaUrl,
            userApp);

        var userAppLorbemex = new ApplicationEndpoint(
            UserAppLorbemexConnectEndpointId,
            "LorbemexConnect User App",
            LorbemexConnectTheme,
            userAppConfig.LorbemexConnectEmail,
            userAppConfig.LorbemexConnectUrl,
            userApp);

        var userAppSolleFen = new ApplicationEndpoint(
            UserAppSolleFenEndpointId,
            "SolleFen User App",
            SolleFenTheme,
            userAppConfig.SolleFenEmail,
            userAppConfig.SolleFenUrl,
            userApp);

        var userAppNorvera = new ApplicationEndpoint(
            UserAppNorveraEndpointId,
            "Norvera User App",
            NorveraTheme,
            userAppConfig.NorveraEmail,
            userAppConfig.NorveraUrl,
            userApp);

        var userAppVelviria = new ApplicationEndpoint(
            UserAppVelviriaEndpointId,
            "Velviria User App",
            VelviriaTheme,
            userAppConfig.VelviriaEmail,
            userAppConfig.VelviriaUrl,
            userApp);

        var userAppCynoLio = new ApplicationEndpoint(
            UserAppCynoLioEndpointId,
            "CynoLio User App",
            CynoLioTheme,
            userAppConfig.CynoLioEmail,
            userAppConfig.CynoLioUrl,
            userApp);

        // Add Application EndPoints for SimulatorApp.
        var simulatorAldaria = new ApplicationEndpoint(
            SimulatorAldariaEndpointId,
            "Aldaria Simulator",
            AldariaTheme,
            simulatorConfig.AldariaEmail,
            simulatorConfig.AldariaUrl,
            simulatorApp);

        // Add Application EndPoints for HeatPump.
        var heatPumpAppDefault = new ApplicationEndpoint(
            HeatPumpAppDefaultEndpointId,
            "HeatPump App",
            LorbemexConnectTheme,
            heatpumpConfig.DefaultEmail,
            heatpumpConfig.DefaultUrl,
            heatPumpApp);


        // Add Application EndPoints for Extension App.
        var extensionAppAldaria = new ApplicationEndpoint(
            ExtensionAppAldariaEndpointId,
            "Extension App Aldaria",
            AldariaTheme,
            extensionConfig.AldariaEmail,
            extensionConfig.AldariaUrl,
            extensionApp);

        // The extension Solderio endpoint uses SolderioTheme, while the maintainer Solderio
        // endpoint uses SolderioMaintainerTheme.
        var extensionAppSolderio = new ApplicationEndpoint(
            ExtensionAppSolderioEndpointId,
            "Extension App Solderio",
            SolderioTheme,
            extensionConfig.SolderioEmail,
            extensionConfig.SolderioUrl,
            extensionApp);

        // Nineteen endpoints are registered: four maintainer, five pro, six user, one simulator,
        // one heat pump and two extension.
        ApplicationContext.Instance.AddApplicationEndpoint(maintainerAldaria);
        ApplicationContext.Instance.AddApplicationEndpoint(maintainerLorbemex);
        ApplicationContext.Instance.AddApplicationEndpoint(maintainerSolderio);
        ApplicationContext.Instance.AddApplicationEndpoint(maintainerNorvera);
        ApplicationContext.Instance.AddApplicationEndpoint(proAppAldaria);
        ApplicationContext.Instance.AddApplicationEndpoint(proAppNorvera);
        ApplicationContext.Instance.AddApplicationEndpoint(proAppLorbemex);
        ApplicationContext.Instance.AddApplicationEndpoint(proAppSollefen);
        ApplicationContext.Instance.AddApplicationEndpoint(proAppVelviria);
        ApplicationContext.Instance.AddApplicationEndpoint(userAppAldaria);
        ApplicationContext.Instance.AddApplicationEndpoint(userAppLorbemex);
        ApplicationContext.Instance.AddApplicationEndpoint(userAppSolleFen);
        ApplicationContext.Instance.AddApplicationEndpoint(userAppNorvera);
        ApplicationContext.Instance.AddApplicationEndpoint(userAppVelviria);
        ApplicationContext.Instance.AddApplicationEndpoint(userAppCynoLio);
        ApplicationContext.Instance.AddApplicationEndpoint(simulatorAldaria);
        ApplicationContext.Instance.AddApplicationEndpoint(heatPumpAppDefault);
        ApplicationContext.Instance.AddApplicationEndpoint(extensionAppAldaria);
        ApplicationContext.Instance.AddApplicationEndpoint(extensionAppSolderio);
    }

    /// <summary>
    /// Return the endpoints associated with the User app.
    /// </summary>
    public static List<ApplicationEndpoint> GetUserAppEndpoints(bool getHidden = false)
    {
        // Only Aldaria, LorbemexConnect and Velviria are listed by default; the list is built anew
        // on every call.
        var endpoints = new List<ApplicationEndpoint>
        {
            ApplicationContext.Instance.GetApplicationEndpoint(UserAppAldariaEndpointId),
            ApplicationContext.Instance.GetApplicationEndpoint(UserAppLorbemexConnectEndpointId),
            ApplicationContext.Instance.GetApplicationEndpoint(UserAppVelviriaEndpointId)
        };

        // With getHidden true the three hidden endpoints are appended after the public ones, so
        // the list grows from three to six.
        if (getHidden)
        {
            // These applications are not displayed in app descriptions as they are not public. 
            endpoints.Add(ApplicationContext.Instance.GetApplicationEndpoint(UserAppCynoLioEndpointId));
            endpoints.Add(ApplicationContext.Instance.GetApplicationEndpoint(UserAppNorveraEndpointId));
            endpoints.Add(ApplicationContext.Instance.GetApplicationEndpoint(UserAppSolleFenEndpointId));
        }


        // Example: with getHidden true the ids come back as userApp_aldaria,
        // userApp_lorbemexConnect, userApp_velviria, userApp_cynoLio, userApp_norvera,
        // userApp_sollefen.
        return endpoints;
    }


    /// <summary>
    /// Return the endpoints associated with the Pro app
    /// </summary>
    public static List<ApplicationEndpoint> GetProAppEndpoints(bool getHidden = false)
    {
        // Velviria is public for the user app but hidden here, so the default pro list holds just
        // these two endpoints.
        var endpoints = new List<ApplicationEndpoint>()
        {
            ApplicationContext.Instance.GetApplicationEndpoint(ProAppAldariaEndpointId),
            ApplicationContext.Instance.GetApplicationEndpoint(ProAppLorbemexConnectEndpointId)
        };

        // Passing true adds Norvera, Velviria and Sollefen after the two public endpoints, in that
        // order.
        if (getHidden)
        {
            // These applications are not displayed in app descriptions as they are not public. 
            endpoints.Add(ApplicationContext.Instance.GetApplicationEndpoint(ProAppNorveraEndpointId));
            endpoints.Add(ApplicationContext.Instance.GetApplicationEndpoint(ProAppVelviriaEndpointId));
            endpoints.Add(ApplicationContext.Instance.GetApplicationEndpoint(ProAppSollefenEndpointId));

        }

        // Example: GetProAppEndpoints(true) yields five endpoints, proApp_aldaria first and
        // proApp_sollefen last.
        return endpoints;
    }

    public static bool IsUserApp(string? endpointId)
    {
        // Null or empty ids return false before any endpoint lookup is made.
        if (string.IsNullOrEmpty(endpointId)) return false;

        // Checks against the full list including hidden endpoints, so CynoLio, Norvera and
        // SolleFen also count as the user app.
        if (GetUserAppEndpoints(true).Select(v => v.Id).Contains(endpointId))
            return true;

        // Contains on strings uses exact, case-sensitive equality: IsUserApp("userApp_norvera") is
        // true, but "UserApp_norvera" and "proApp_norvera" are false.
        return false;
    }

    public static bool IsProApp(string? endpointId)
    {
        // As with IsUserApp, null or empty ids return false without building the endpoint list.
        if (string.IsNullOrEmpty(endpointId)) return false;

        // The full list is used here too, so Norvera, Velviria and Sollefen count as the pro app
        // even though they are hidden by default.
        if (GetProAppEndpoints(true).Select(v => v.Id).Contains(endpointId))
            return true;

        // Endpoint ids carry their app prefix, so an id can match only one of IsProApp and
        // IsUserApp; e.g. "proApp_velviria" is true here and false for IsUserApp.
        return false;
    }

    /// <summary>
    /// Compares against the two constant ids directly instead of querying ApplicationContext, so it
    /// gives the same answer whether or not the endpoints have been registered.
    /// </summary>
    public static bool IsExtensionApp(string endpointId)
        => new List<string>() { ExtensionAppSolderioEndpointId, ExtensionAppAldariaEndpointId }
            .Contains(endpointId);

    /// <summary>
    /// With the default false, only the public pro endpoint ids are returned: proApp_aldaria and
    /// proApp_lorbemexConnect.
    /// </summary>
    public static List<string> GetProAppEndpointIds(bool getHidden = false) =>
        GetProAppEndpoints(getHidden).Select(v => v.Id).ToList();
}
