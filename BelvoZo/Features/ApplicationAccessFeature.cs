/*
 * Declares application-access RBAC features as an extended enum, AccessMaintainerApp (0) and
 * AccessProApp (1), which the application factory attaches to the maintainer and pro applications.
 */
namespace BelvoZo.Features;

using System.Collections.Generic;
using PrirerenStd.Service.Rbac.Model;
using PrirerenStd.SystemExt.Utils;

public class ApplicationAccessFeature : RbacFeature
{
    protected ApplicationAccessFeature(string name, int value) : base(name, value) { }

    // Can access to MaintainerApp
    [EnumValue(0)]
    public static ApplicationAccessFeature AccessMaintainerApp { get; private set; } = null!;

    // Can access to Pro App.
    [EnumValue(1)]
    public static ApplicationAccessFeature AccessProApp { get; private set; } = null!;

    public static IEnumerable<ApplicationAccessFeature> Values { get; private set; } = null!;

    static ApplicationAccessFeature()
    {
        // The properties start as null behind private setters, and within this class only this
        // Init call, run by the static constructor, can fill them.
        ExtendedEnum.Init<ApplicationAccessFeature>();
    }
}
