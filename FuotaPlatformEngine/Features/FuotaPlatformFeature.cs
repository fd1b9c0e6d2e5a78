/*
 * Declares the platform's permissions as an extended enum with five members. Each member has a
 * fixed EnumValue from 0 to 4 and a private setter, so the static constructor's ExtendedEnum.Init
 * call is what populates them.
 */
using PrirerenStd.Service.Rbac.Model;
using PrirerenStd.SystemExt.Utils;

namespace FuotaPlatformEngine.Features;

public class FuotaPlatformFeature : RbacFeature
{
    [EnumValue(0)]
    public static FuotaPlatformFeature ViewUsersManagement { get; private set; }

    [EnumValue(1)]
    public static FuotaPlatformFeature EditUsersManagement { get; private set; }

    [EnumValue(2)]
    public static FuotaPlatformFeature ViewUpdatesManagement { get; private set; }

    [EnumValue(3)]
    public static FuotaPlatformFeature EditUpdatesManagement { get; private set; }

    [EnumValue(4)]
    public static FuotaPlatformFeature EditUpdateReferences { get; private set; }

    /// <summary>
    /// The new modifier hides the base Values with a sequence typed to this class's members.
    /// </summary>
    public static new IEnumerable<FuotaPlatformFeature> Values { get; private set; }

    static FuotaPlatformFeature()
    {
        ExtendedEnum.Init<FuotaPlatformFeature>();
    }

    protected FuotaPlatformFeature(string name, int value) : base(name, value)
    {
    }
}
