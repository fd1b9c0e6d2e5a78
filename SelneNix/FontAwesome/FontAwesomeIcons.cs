namespace SelneNix.FontAwesome;

/// <summary>
/// Font Awesome glyphs, drawn with the "FaSolidIcons" font.
/// </summary>
public static class FontAwesomeIcons
{
    public const string Eye = "\uf06e";

    public const string EyeSlash = "\uf070";
}
