/*
 * A neumorphic field built from one Border, the pill, that is the view's only Content. Every
 * bindable property made by Create calls Draw when it changes, and so does BackgroundColor through
 * OnPropertyChanged, so the pill always mirrors the current values. Draw rebuilds the pill's
 * content, background, shape and shadow each time. ContentProperty makes a XAML child the
 * InnerView.
 */
using Microsoft.Maui.Controls.Shapes;

namespace SelneNix.Controls.NeoControls;

/// <summary>
/// A neumorphic field: its inner view (an entry) sits in a rounded pill of the background colour, lifted from the
/// background by a soft shadow ShadowDistance away, ShadowBlur wide and Elevation opaque.
/// </summary>
[ContentProperty(nameof(InnerView))]
public class NeoEntry : ContentView
{
    /// <summary>
    /// The four doubles default to 0: square corners, a shadow with no offset, no blur and opacity
    /// 0, so no shadow shows until Elevation is set.
    /// </summary>
    public static readonly BindableProperty CornerRadiusProperty = Create(nameof(CornerRadius), 0d);

    public static readonly BindableProperty ShadowDistanceProperty = Create(nameof(ShadowDistance), 0d);

    public static readonly BindableProperty ElevationProperty = Create(nameof(Elevation), 0d);

    public static readonly BindableProperty ShadowBlurProperty = Create(nameof(ShadowBlur), 0d);

    public static readonly BindableProperty InnerViewProperty = Create(nameof(InnerView), (View?)null);

    /// <summary>
    /// StrokeThickness 0 leaves the pill with no outline.
    /// </summary>
    private readonly Border _pill = new() { StrokeThickness = 0 };

    public NeoEntry()
    {
        Content = _pill;
        Draw();
    }

    public double CornerRadius { get => (double)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }

    public double ShadowDistance { get => (double)GetValue(ShadowDistanceProperty); set => SetValue(ShadowDistanceProperty, value); }

    public double Elevation { get => (double)GetValue(ElevationProperty); set => SetValue(ElevationProperty, value); }

    public double ShadowBlur { get => (double)GetValue(ShadowBlurProperty); set => SetValue(ShadowBlurProperty, value); }

    public View? InnerView { get => (View?)GetValue(InnerViewProperty); set => SetValue(InnerViewProperty, value); }

    protected override void OnPropertyChanged(string? propertyName = null)
    {
        base.OnPropertyChanged(propertyName);
        // BackgroundColor is not made by Create, so it is watched here for the pill to copy it.
        if (propertyName == nameof(BackgroundColor))
        {
            Draw();
        }
    }

    private static BindableProperty Create<T>(string name, T defaultValue)
    {
        // T comes from the default value, so the defaults must be written as 0d: a plain 0 would
        // make an int property, and the getters' (double) unboxing would then throw.
        return BindableProperty.Create(name, typeof(T), typeof(NeoEntry), defaultValue, propertyChanged: (entry, _, _) => ((NeoEntry)entry).Draw());
    }

    private void Draw()
    {
        _pill.Content = InnerView;
        _pill.BackgroundColor = BackgroundColor;
        _pill.StrokeShape = new RoundRectangle { CornerRadius = CornerRadius };
        // The shadow falls down and right for a positive distance: ShadowDistance 4 gives Offset
        // (4, 4), and Elevation 0.3 gives black at 30% opacity.
        _pill.Shadow = new Shadow { Brush = Colors.Black, Offset = new Point(ShadowDistance, ShadowDistance), Radius = (float)ShadowBlur, Opacity = (float)Elevation };
    }
}
