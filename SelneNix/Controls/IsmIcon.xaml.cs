/*
 * Shows one icon as a single text glyph in a label named label, which InitializeComponent creates.
 * Three bindable properties drive it: Icon picks the character and font family, IconColor the text
 * colour and IconSize the font size. Each property's change callback writes the new value back
 * through the CLR setter, so values from XAML, bindings and code reach the label the same way.
 * MapIcon runs six group mappers in a fixed order over the shared label, each handling only its
 * own IconValue cases. Some cases tint the label, but only while IconColor is still at its
 * default.
 */
using SelneNix.Enums;
using CommunityToolkit.Mvvm.ComponentModel;

namespace SelneNix.Controls;

/// <summary>
/// Die Klasse stellt ein Icon dar
/// </summary>
[INotifyPropertyChanged]
public partial class IsmIcon : ContentView
{
    /// <summary>
    /// Default StatusUnknown, two-way by default. ChangeIcon fires only when the stored value
    /// actually changes, so the default itself never reaches MapIcon through it; the constructor
    /// maps it instead.
    /// </summary>
    public static readonly BindableProperty IconProperty = BindableProperty.Create(nameof(Icon), typeof(IconValue), typeof(IsmIcon), IconValue.StatusUnknown, BindingMode.TwoWay, null, ChangeIcon);

    /// <summary>
    /// [nullable] enum: IconValue
    /// values:
    ///     -> action
    ///     -> control
    ///     -> file
    ///     -> navigation    
    ///     -> standard
    ///     -> status
    /// Der setzt den Parameter Icon vom Typ IconValue. Je nach Wert wird ein Icon oder ein Emoji angezeigt
    /// </summary>
    public IconValue? Icon
    {
        // Reads the bindable store; the cast unboxes the stored enum into the nullable return
        // type.
        get => (IconValue)GetValue(IconProperty);
        set
        {
            // SetValue fires ChangeIcon on a real change, and that callback assigns Icon again.
            // The repeated SetValue with the same value changes nothing, so MapIcon runs inside
            // the callback and once more below. Mapping twice gives the same label state, since
            // MapIcon starts from IconColor each time.
            SetValue(IconProperty, value);
            MapIcon();
        }
    }

    /// <summary>
    /// Default DimGrey. The mappers compare IconColor against this default to decide whether an
    /// icon may apply its own colour. Changing the default here also changes which colour counts as
    /// not chosen.
    /// </summary>
    public static readonly BindableProperty IconColorProperty = BindableProperty.Create(nameof(IconColor), typeof(Color), typeof(IsmIcon), Colors.DimGrey, BindingMode.TwoWay, null, ChangeColor);

    public Color IconColor
    {
        get => (Color)GetValue(IconColorProperty);
        set
        {
            SetValue(IconColorProperty, value);
            // Only the label colour is touched and MapIcon does not run. A per-icon tint such as
            // Gold for ControlFavorite is therefore replaced by this colour. Setting DimGrey back
            // shows DimGrey until Icon is mapped again.
            label.TextColor = value;
        }
    }

    /// <summary>
    /// Default Medium, which GetFontSize maps to 20 through its default branch.
    /// </summary>
    public static readonly BindableProperty IconSizeProperty = BindableProperty.Create(nameof(IconSize), typeof(SizeValue), typeof(IsmIcon), SizeValue.Medium, BindingMode.TwoWay, null, ChangeSize);

    public SizeValue IconSize
    {
        get => (SizeValue)GetValue(IconSizeProperty);
        set
        {
            SetValue(IconSizeProperty, value);
            // The enum is translated to a number on each set; the label keeps the number, not the
            // enum.
            label.FontSize = GetFontSize(value);
        }
    }

    public IsmIcon()
    {
        // Must run first, because it creates label, which every later line and every callback
        // writes to.
        InitializeComponent();

        // Property callbacks do not run for default values, so the defaults (Medium, DimGrey,
        // StatusUnknown) are pushed to the label here. Without these three steps, a control with
        // no attributes set would not show its defaults at all.
        label.FontSize = GetFontSize(this.IconSize);
        label.TextColor = this.IconColor;
        MapIcon();
    }

    /// <summary>
    /// Change callback used for XAML, bindings and styles alike. It routes the new value through
    /// the Icon setter so that MapIcon runs. A newValue that is not an IconValue, such as null, is
    /// ignored and leaves the label as it was.
    /// </summary>
    private static void ChangeIcon(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is IsmIcon ctrl)
        {
            if (newValue is IconValue value)
                ctrl.Icon = value;
        }
    }

    /// <summary>
    /// Routes a changed colour through IconColor's setter, which writes it to the label; a newValue
    /// that is not a Color is ignored.
    /// </summary>
    private static void ChangeColor(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is IsmIcon ctrl)
        {
            if (newValue is Color value)
                ctrl.IconColor = value;
        }
    }

    /// <summary>
    /// Routes a changed size through IconSize's setter so the font size is recomputed; a newValue
    /// that is not a SizeValue is ignored.
    /// </summary>
    private static void ChangeSize(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is IsmIcon ctrl)
        {
            if (newValue is SizeValue value)
                ctrl.IconSize = value;
        }
    }

    #region Font size

    /// <summary>
    /// Maps the size enum to a font size in steps of 5: ExtraSmall 10, Small 15, Large 25,
    /// ExtraLarge 30. Medium and any other value fall to the default branch and get 20, so even a
    /// SizeValue cast from an undefined number yields 20.
    /// </summary>
    private double GetFontSize(SizeValue sizeValue)
    {
        switch (sizeValue)
        {
            case SizeValue.ExtraSmall:
                return 10;
            case SizeValue.Small:
                return 15;
            case SizeValue.Large:
                return 25;
            case SizeValue.ExtraLarge:
                return 30;
            default:
                return 20;
        }
    }

    #endregion

    #region Mapping

    /// <summary>
    /// Rebuilds text, font family and colour from the current Icon. Every mapper is called for
    /// every icon, and each switch matches only its own group's names. At most one mapper therefore
    /// sets Text, and a value that no mapper lists keeps the previous icon's Text.
    /// </summary>
    private void MapIcon()
    {
        // Each icon starts from IconColor, so a per-icon colour goes away with its icon.
        label.TextColor = IconColor;
        // Order matters because MapActionIcon sets FaSolidIcons unconditionally. Later mappers
        // then override the family for their own icons, such as FaRegularIcons for FileImage.
        // Calling it last would switch those icons back to the solid family.
        MapActionIcon();
        MapControlIcon();
        MapFileIcon();
        MapNavIcon();
        MapStandardIcon();
        MapStatusIcon();
    }

    /// <summary>
    /// Sets Text only for action icons, but always sets the solid family at the end, whatever Icon
    /// holds. Every other icon thus starts from the solid family before its own mapper runs.
    /// </summary>
    private void MapActionIcon()
    {
        // Each mapper declares its own copy of this family name, so renaming the font means
        // changing every copy.
        const string fontAwesomeSolid = "FaSolidIcons";
        if (Icon != null)
            switch (Icon)
            {
                case IconValue.ActionPrint:
                    // Some icons use a literal Unicode symbol and others an escaped code point.
                    // Both are plain strings, and each draws only if the label's font family, or a
                    // fallback font, has a glyph for it.
                    label.Text = "⎙";
                    break;

                case IconValue.ActionShare:
                    label.Text = "\uf064";
                    break;


                case IconValue.ActionComment:
                    label.Text = "\uf075";
                    break;
                case IconValue.ActionCamera:
                    label.Text = "\uf030";
                    break;
                case IconValue.ActionChangeCamera:
                    label.Text = "\ue0d8";
                    break;
                case IconValue.ActionQrCode:
                    label.Text = "\uf029";
                    break;
                case IconValue.ActionStart:
                    label.Text = "▶";
                    break;
                case IconValue.ActionStop:
                    label.Text = "⏹";
                    break;
                case IconValue.ActionEnvelopeClose:
                    label.Text = "✉";
                    break;
                case IconValue.ActionEnvelopeOpen:
                    label.Text = "\uf2b6";
                    break;
                case IconValue.ActionFlash:
                    label.Text = "⚡";
                    break;
                default:
                    break;
            }
        // None of the action cases sets a family, so this line alone decides their font. It sits
        // outside the if and the switch, so it also runs when Icon is not an action icon.
        label.FontFamily = fontAwesomeSolid;
    }

    /// <summary>
    /// Handles the file group. Every case sets Text and family together, all on the solid family
    /// except FileImage, which uses FaRegularIcons.
    /// </summary>
    private void MapFileIcon()
    {
        const string fontAwesomeSolid = "FaSolidIcons";
        if (Icon != null)
            switch (Icon)
            {
                case IconValue.FileUnknown:
                    label.Text = "\uf016"; //'fileunknown',
                    label.FontFamily = fontAwesomeSolid;
                    break;
                case IconValue.FileCode:
                    label.Text = "\uf1c9"; //'filecode',
                    label.FontFamily = fontAwesomeSolid;
                    break;
                case IconValue.FileImage:
                    label.Text = "\uf03e"; //'fileimage',
                    label.FontFamily = "FaRegularIcons";
                    break;
                case IconValue.FileArchive:
                    label.Text = "\uf1c6"; //'filearchive',
                    label.FontFamily = fontAwesomeSolid;
                    break;
                case IconValue.FileSheet:
                    label.Text = "\uf1c3"; //'filetable',
                    label.FontFamily = fontAwesomeSolid;
                    break;
                case IconValue.FileText:
                    label.Text = "\uf1c2"; //'filetext',
                    label.FontFamily = fontAwesomeSolid;
                    break;
                case IconValue.FilePdf:
                    label.Text = "\uf1c1"; //'filepdf',
                    label.FontFamily = fontAwesomeSolid;
                    break;
                default:
                    break;
            }
    }

    /// <summary>
    /// Handles the control group. ControlChecked and ControlUnchecked use the regular family, and
    /// all other cases use the solid one.
    /// </summary>
    private void MapControlIcon()
    {
        const string fontAwesomeSolid = "FaSolidIcons";
        const string fontAwesomeRegular = "FaRegularIcons";
        if (Icon != null)
            switch (Icon)
            {
                case IconValue.ControlChecked:
                    // Checked and unchecked differ in glyph only; neither changes the colour.
                    label.Text = "☑"; //'checkboxmarked',
                    label.FontFamily = fontAwesomeRegular;
                    break;
                case IconValue.ControlUnchecked:
                    label.Text = "■"; //'checkboxblankoutline',
                    label.FontFamily = fontAwesomeRegular;
                    break;
                case IconValue.ControlExpand:
                    label.Text = "\uf065"; //'expand',
                    label.FontFamily = fontAwesomeSolid;
                    break;
                case IconValue.ControlCollapse:
                    label.Text = "\uf066"; //'collapse',
                    label.FontFamily = fontAwesomeSolid;
                    break;
                case IconValue.ControlOk:
                    label.Text = "✓";
                    label.FontFamily = fontAwesomeSolid;
                    break;
                case IconValue.ControlCancel:
                    label.Text = "\uf05e";
                    label.FontFamily = fontAwesomeSolid;
                    break;
                case IconValue.ControlDelete:
                    label.Text = "\uf1f8";
                    label.FontFamily = fontAwesomeSolid;
                    break;
                case IconValue.ControlAdd:
                    label.Text = "+";
                    label.FontFamily = fontAwesomeSolid;
                    break;
                case IconValue.ControlEdit:
                    label.Text = "\uf044";
                    label.FontFamily = fontAwesomeSolid;
                    break;
                case IconValue.ControlPrevious:
                    label.Text = "⏪";
                    label.FontFamily = fontAwesomeSolid;
                    break;
                case IconValue.ControlPreviousFast:
                    label.Text = "⏮";
                    label.FontFamily = fontAwesomeSolid;
                    break;
                case IconValue.ControlNext:
                    label.Text = "⏩";
                    label.FontFamily = fontAwesomeSolid;
                    break;
                case IconValue.ControlNextFast:
                    label.Text = "⏭";
                    label.FontFamily = fontAwesomeSolid;
                    break;
                case IconValue.ControlNull:
                    // Same code point as StatusUnknown, so ControlNull looks like the default
                    // icon.
                    label.Text = "\uf059";
                    label.FontFamily = fontAwesomeSolid;
                    break;
                case IconValue.ControlFavorite:
                    // Same glyph as ControlUnFavorite; the two differ only in their default tint.
                    label.Text = "\u2b50"; //'favorite',
                    label.FontFamily = fontAwesomeSolid;
                    // Tints Gold only while IconColor still equals DimGrey, the property default,
                    // so any explicit colour wins. MapIcon has already reset the label to
                    // IconColor, so without this line both favourite states would look alike.
                    if (Equals(this.IconColor, IconColorProperty.DefaultValue)) this.label.TextColor = Colors.Gold;
                    break;
                case IconValue.ControlUnFavorite:
                    label.Text = "\u2b50";
                    label.FontFamily = fontAwesomeSolid;
                    // Same rule with Silver: with no colour chosen, favourite shows Gold and
                    // not-favourite shows Silver.
                    if (Equals(this.IconColor, IconColorProperty.DefaultValue)) this.label.TextColor = Colors.Silver;
                    break;
                case IconValue.ControlZoomIn:
                    label.Text = "\uf00e";
                    label.FontFamily = fontAwesomeSolid;
                    break;
                case IconValue.ControlZoomOut:
                    label.Text = "\uf010";
                    label.FontFamily = fontAwesomeSolid;
                    break;
                case IconValue.ControlFilter:
                    label.Text = "\uf0b0";
                    label.FontFamily = fontAwesomeSolid;
                    break;
                case IconValue.ControlHistory:
                    label.Text = "\uf1da";
                    label.FontFamily = fontAwesomeSolid;
                    break;
                case IconValue.ControlIndent:
                    label.Text = "\uf03c";
                    label.FontFamily = fontAwesomeSolid;
                    break;
                case IconValue.ControlOutdent:
                    label.Text = "\uf03b";
                    label.FontFamily = fontAwesomeSolid;
                    break;
                case IconValue.ControlCaretUp:
                    label.Text = "\uf0d8";
                    label.FontFamily = fontAwesomeSolid;
                    break;
                case IconValue.ControlCaretDown:
                    label.Text = "\uf0d7";
                    label.FontFamily = fontAwesomeSolid;
                    break;
                case IconValue.ControlCaretLeft:
                    label.Text = "\uf0d9";
                    label.FontFamily = fontAwesomeSolid;
                    break;
                case IconValue.ControlCaretRight:
                    label.Text = "\uf0da";
                    label.FontFamily = fontAwesomeSolid;
                    break;
                default:
                    break;
            }
    }

    /// <summary>
    /// Handles the navigation group, all on the solid family. The four arrows are literal Unicode
    /// characters rather than escaped code points.
    /// </summary>
    private void MapNavIcon()
    {
        const string fontAwesomeSolid = "FaSolidIcons";
        if (Icon != null)
            switch (Icon)
            {
                case IconValue.NavHome:
                    label.Text = "\uf015";
                    label.FontFamily = fontAwesomeSolid;
                    break;
                case IconValue.NavBack:
                    label.Text = "←";
                    label.FontFamily = fontAwesomeSolid;
                    break;
                case IconValue.NavNext:
                    label.Text = "→";
                    label.FontFamily = fontAwesomeSolid;
                    break;
                case IconValue.NavUp:
                    label.Text = "↑";
                    label.FontFamily = fontAwesomeSolid;
                    break;
                case IconValue.NavDown:
                    label.Text = "↓";
                    label.FontFamily = fontAwesomeSolid;
                    break;
                case IconValue.NavSearch:
                    label.Text = "\uf002";
                    label.FontFamily = fontAwesomeSolid;
                    break;
                case IconValue.NavUndo:
                    label.Text = "\uf2ea";
                    label.FontFamily = fontAwesomeSolid;
                    break;
                default:
                    break;
            }
    }

    /// <summary>
    /// Handles the standard group. StandardSuccess and StandardCalendar use the regular family and
    /// the rest use the solid one. No case here changes the colour.
    /// </summary>
    private void MapStandardIcon()
    {
        const string fontAwesomeSolid = "FaSolidIcons";
        const string fontAwesomeRegular = "FaRegularIcons";
        if (Icon != null)
            switch (Icon)
            {
                case IconValue.StandardSuccess:
                    label.Text = "\uf058";
                    label.FontFamily = fontAwesomeRegular;
                    break;
                case IconValue.StandardDanger:
                    label.Text = "\uf06a";
                    label.FontFamily = fontAwesomeSolid;
                    break;
                case IconValue.StandardWarning:
                    // Same character as StatusWarning, so both values show the same glyph.
                    label.Text = "⚠";
                    label.FontFamily = fontAwesomeSolid;
                    break;
                case IconValue.StandardInfo:
                    label.Text = "\uf05a";
                    label.FontFamily = fontAwesomeSolid;
                    break;
                case IconValue.StandardLanguage:
                    label.Text = "\uf1ab";
                    label.FontFamily = fontAwesomeSolid;
                    break;
                case IconValue.StandardLogin:
                    label.Text = "\uf2bd";
                    label.FontFamily = fontAwesomeSolid;
                    break;
                case IconValue.StandardLogout:
                    label.Text = "\uf2f5";
                    label.FontFamily = fontAwesomeSolid;
                    break;
                case IconValue.StandardEraser:
                    label.Text = "×";
                    label.FontFamily = fontAwesomeSolid;
                    break;
                case IconValue.StandardDownload:
                    label.Text = "\uf019";
                    label.FontFamily = fontAwesomeSolid;
                    break;
                case IconValue.StandardUpload:
                    label.Text = "\uf093";
                    label.FontFamily = fontAwesomeSolid;
                    break;
                case IconValue.StandardUser:
                    label.Text = "\uf007";
                    label.FontFamily = fontAwesomeSolid;
                    break;
                case IconValue.StandardRegister:
                    label.Text = "\uf2f6";
                    label.FontFamily = fontAwesomeSolid;
                    break;
                case IconValue.StandardCredential:
                    label.Text = "\uf084";
                    label.FontFamily = fontAwesomeSolid;
                    break;
                case IconValue.StandardParameters:
                    label.Text = "⚙";
                    label.FontFamily = fontAwesomeSolid;
                    break;
                case IconValue.StandardSettings:
                    label.Text = "\uf085";
                    label.FontFamily = fontAwesomeSolid;
                    break;
                case IconValue.StandardCalendar:
                    label.Text = "\uf133";
                    label.FontFamily = fontAwesomeRegular;
                    break;
                case IconValue.StandardChart:
                    label.Text = "\ue0e3";
                    label.FontFamily = fontAwesomeSolid;
                    break;
                case IconValue.StandardGroup:
                    label.Text = "\uf0c0";
                    label.FontFamily = fontAwesomeSolid;
                    break;
                case IconValue.StandardMap:
                    label.Text = "\uf278";
                    label.FontFamily = fontAwesomeSolid;
                    break;
                case IconValue.StandardMapMarker:
                    label.Text = "\uf3c5";
                    label.FontFamily = fontAwesomeSolid;
                    break;
                case IconValue.StandardTag:
                    label.Text = "\uf02b";
                    label.FontFamily = fontAwesomeSolid;
                    break;
                default:
                    break;
            }
    }

    /// <summary>
    /// Handles the status group, which includes StatusUnknown, the Icon default, so a newly built
    /// control shows this mapper's first case. Two pairs share a glyph and differ only by default
    /// tint: Online/Offline and WifiOn/WifiOff.
    /// </summary>
    private void MapStatusIcon()
    {
        const string fontAwesomeSolid = "FaSolidIcons";
        if (Icon != null)
            switch (Icon)
            {
                case IconValue.StatusUnknown:
                    label.Text = "\uf059";
                    label.FontFamily = fontAwesomeSolid;
                    break;
                case IconValue.StatusOnline:
                    label.Text = "●";
                    label.FontFamily = fontAwesomeSolid;
                    // Green here and Red for StatusOffline, applied only while IconColor is the
                    // DimGrey default. With an explicit colour, both dots look the same.
                    if (Equals(this.IconColor, IconColorProperty.DefaultValue)) this.label.TextColor = Colors.Green;
                    break;
                case IconValue.StatusOffline:
                    label.Text = "●";
                    label.FontFamily = fontAwesomeSolid;
                    if (Equals(this.IconColor, IconColorProperty.DefaultValue)) this.label.TextColor = Colors.Red;
                    break;
                case IconValue.StatusCritical:
                    label.Text = "\uf1e2";
                    label.FontFamily = fontAwesomeSolid;
                    break;
                case IconValue.StatusError:
                    label.Text = "❎";
                    label.FontFamily = fontAwesomeSolid;
                    break;
                case IconValue.StatusWarning:
                    label.Text = "⚠"; //'attention',
                    label.FontFamily = fontAwesomeSolid;
                    break;
                case IconValue.StatusInfo:
                    label.Text = "\uf129";
                    label.FontFamily = fontAwesomeSolid;
                    break;
                case IconValue.StatusDebug:
                    label.Text = "\uf188";
                    label.FontFamily = fontAwesomeSolid;
                    break;
                case IconValue.StatusOk:
                    label.Text = "\uf087"; //'ok',
                    label.FontFamily = fontAwesomeSolid;
                    break;
                case IconValue.StatusWifiOn:
                    label.Text = "\uf1eb";
                    label.FontFamily = fontAwesomeSolid;
                    // Same shared-glyph rule: ForestGreen when on and LightGrey when off, unless
                    // IconColor holds something other than DimGrey.
                    if (Equals(this.IconColor, IconColorProperty.DefaultValue)) this.label.TextColor = Colors.ForestGreen;
                    break;
                case IconValue.StatusWifiOff:
                    label.Text = "\uf1eb";
                    label.FontFamily = fontAwesomeSolid;
                    if (Equals(this.IconColor, IconColorProperty.DefaultValue)) this.label.TextColor = Colors.LightGrey;
                    break;
                case IconValue.StatusSleeping:
                    label.Text = "⏾";
                    label.FontFamily = fontAwesomeSolid;
                    break;
                case IconValue.StatusBatteryEmpty:
                    // Each battery level is its own enum value with its own glyph. Nothing here
                    // derives the level from a number, so callers must choose the value.
                    label.Text = "\uf244";
                    label.FontFamily = fontAwesomeSolid;
                    break;
                case IconValue.StatusBatteryQuarter:
                    label.Text = "\uf243";
                    label.FontFamily = fontAwesomeSolid;
                    break;
                case IconValue.StatusBatteryHalf:
                    label.Text = "\uf242";
                    label.FontFamily = fontAwesomeSolid;
                    break;
                case IconValue.StatusBatteryThreeQuarters:
                    label.Text = "\uf241";
                    label.FontFamily = fontAwesomeSolid;
                    break;
                case IconValue.StatusBatteryFull:
                    label.Text = "\uf240";
                    label.FontFamily = fontAwesomeSolid;
                    break;
                case IconValue.StatusVisible:
                    label.Text = "\uf06e";
                    label.FontFamily = fontAwesomeSolid;
                    break;
                case IconValue.StatusNotVisible:
                    label.Text = "\uf070";
                    label.FontFamily = fontAwesomeSolid;
                    break;
                case IconValue.StatusLock:
                    label.Text = "\uf023";
                    label.FontFamily = fontAwesomeSolid;
                    break;
                case IconValue.StatusUnlock:
                    label.Text = "\uf3c1";
                    label.FontFamily = fontAwesomeSolid;
                    break;
                case IconValue.StatusNotificationOn:
                    label.Text = "\uf0a2";
                    label.FontFamily = fontAwesomeSolid;
                    break;
                case IconValue.StatusNotificationOff:
                    label.Text = "\uf1f6";
                    label.FontFamily = fontAwesomeSolid;
                    break;
                case IconValue.StatusBars:
                    label.Text = "\uf0c9";
                    label.FontFamily = fontAwesomeSolid;
                    break;
                // An icon from another group ends here, keeping the Text and family that the
                // earlier mappers set.
                default:
                    break;
            }
    }

    #endregion
}
