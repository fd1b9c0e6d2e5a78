/*
 * Sets up the database mapping for the update platform. Map reads the FuotaScope from
 * FuotaConfiguration, maps the two entity types and the shared Ingeli and RBAC models onto it, and
 * then seeds an admin role and the super-admin accounts. MapExtendedEnum registers the theme and
 * feature extended enums after the base ones, and MapSyncEntities maps nothing.
 */
using PrirerenStd.Configuration;
using PrirerenStd.Mapping;
using PrirerenStdDatabase;
using PrirerenStdDatabase.Database;
using PrirerenStdDatabase.Mapping;
using PrirerenStdDatabase.Service.Rbac;
using PrirerenStdDatabase.Service.Rbac.Models;

namespace FuotaPlatformEngine.Database;

public class FuotaDatabaseFactory : DatabaseFactoryBase
{
    public const string FuotaRoleGroupName = "Fuota";

    public static void MapFuotaEntities(IdbScope scope)
    {
        var mapper = IdbMapper.Instance;
        // Each type is mapped under the given name in the scope; the two names here must stay
        // distinct.
        mapper.MapEntity(typeof(Models.FuotaContext), "FuotaContext", scope);
        mapper.MapEntity(typeof(Models.UpdateRequest), "UpdateRequest", scope);
    }

    /// <summary>
    /// Fuota entities are mapped onto the configured FuotaScope.
    /// </summary>
    public override void Map()
    {
        var scope = ConfigurationProvider.Instance.GetConfiguration<Configuration.FuotaConfiguration>().FuotaScope;
    
        MapFuotaEntities(scope);
        MapIngeliStdModels(scope);
        UseMapRbacEntities(scope);
        // Runs after UseMapRbacEntities, because it creates role and user records in the mapped
        // scope.
        InitialConfiguration();
    }

    public override void MapExtendedEnum()
    {
        base.MapExtendedEnum();
        // The theme enum is the only one mapped with an explicit false argument; the others use
        // the default.
        ExtendedEnumMapper.Instance.MapExtendedEnum<PrirerenStd.Service.Theme.ThemeBase>(false);
        ExtendedEnumMapper.Instance.MapExtendedEnum<PrirerenStd.Service.Rbac.Model.RbacFeature>();
        ExtendedEnumMapper.Instance.MapExtendedEnum<PrirerenStd.Service.Rbac.Model.BaseFeature>();
        ExtendedEnumMapper.Instance.MapExtendedEnum<Features.FuotaPlatformFeature>();
    }

    public override void MapSyncEntities()
    {
    }

    private void InitialConfiguration()
    {
        // The admin role belongs to the Fuota credential scope and is given only the
        // FuotaPlatformFeature type.
        FeatureInitializer.Instance.MakeAdminRole("Admin Fuota", FuotaRoleGroupName,
            Init.FuotaApplicationFactory.FuotaCredentialScopeId, new() { typeof(Features.FuotaPlatformFeature) });

        // The super admins are set for the same credential scope that FuotaApplicationFactory
        // registers.
        FeatureInitializer.Instance.SetSuperAdmins<User>(Init.FuotaApplicationFactory.FuotaCredentialScopeId,
            "superadmin1@fuota.example",
            "superadmin2@fuota.example",
            "superadmin3@fuota.example"
        );
    }
}
