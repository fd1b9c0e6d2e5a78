/*
 * A password input control that wraps an inner Entry named Entry and mirrors a set of bindable
 * properties onto it. Each bindable property has a changed callback that calls the matching CLR
 * setter, and each setter stores the value and then copies it to Entry, so values set from a
 * binding or from code both reach the inner control. The constructor pushes the starting values
 * into Entry and forwards its Completed and TextChanged events. A reveal button, shown only while
 * the text is not blank, flips IsPassword and swaps EyeIcon; those two and IconColor are
 * observable fields that raise PropertyChanged.
 */
using System.ComponentModel;
using CommunityToolkit.Mvvm.ComponentModel;
using SelneNix.FontAwesome;
using Microsoft.Maui.Controls;

namespace SelneNix.Controls.NeoControls;

[INotifyPropertyChanged]
public partial class PasswordEntry
{
    /// <summary>
    /// Raised with the inner Entry as sender, not this control, because the constructor's lambdas
    /// pass the sender straight through.
    /// </summary>
    public event EventHandler? Completed;
    public event EventHandler? TextChanged;

    /// <summary>
    /// Text defaults to null, and its callback, unlike the other callbacks, does not type-check the
    /// new value before using it.
    /// </summary>
    public static readonly BindableProperty TextProperty =
        BindableProperty.Create(nameof(Text), typeof(string),
            typeof(PasswordEntry), null, BindingMode.TwoWay,
            propertyChanged: ChangeText);

    public static readonly BindableProperty TextColorProperty =
        BindableProperty.Create(nameof(TextColor), typeof(Color),
            typeof(PasswordEntry), Colors.DimGrey, BindingMode.TwoWay,
            propertyChanged: ChangeTextColor);

    public static readonly BindableProperty EntryBackgroundColorProperty =
        BindableProperty.Create(nameof(EntryBackgroundColor), typeof(Color), typeof(PasswordEntry),
            Colors.Transparent, BindingMode.TwoWay,
            propertyChanged: ChangeEntryBackgroundColor);

    public static readonly BindableProperty PlaceholderColorProperty =
        BindableProperty.Create(nameof(PlaceholderColor), typeof(Color),
            typeof(PasswordEntry), Colors.Gray, BindingMode.TwoWay,
            propertyChanged: ChangePlaceholderColor);

    public static readonly BindableProperty FontSizeProperty =
        BindableProperty.Create(nameof(FontSize), typeof(double), typeof(PasswordEntry), 20.0, BindingMode.TwoWay,
            propertyChanged: ChangeFontSize);

    public static readonly BindableProperty FontFamilyProperty =
        BindableProperty.Create(nameof(FontFamily), typeof(string), typeof(PasswordEntry), "Poppins", BindingMode.TwoWay,
            propertyChanged: ChangeFontFamily);

    /// <summary>
    /// EyeColor is not given to Entry; its setter copies it into the observable IconColor instead.
    /// </summary>
    public static readonly BindableProperty EyeColorProperty =
        BindableProperty.Create(nameof(EyeColor), typeof(Color), typeof(PasswordEntry), Colors.Gray, BindingMode.TwoWay, 
            propertyChanged: ChangeEyeColor);
    
    public static readonly BindableProperty PlaceholderProperty =
        BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(PasswordEntry), "Password", BindingMode.TwoWay,
            propertyChanged: ChangePlaceholder);
    
    public string Text
    {
        get => (string)GetValue(TextProperty);
        set
        {
            SetValue(TextProperty, value);
            // When a binding changes Text, ChangeText calls this setter, so Entry gets the new
            // value here too; when Entry itself was the source, this writes the same text back.
            Entry.Text = value;
        }
    }

    public Color TextColor
    {
        get => (Color)GetValue(TextColorProperty);
        set
        {
            SetValue(TextColorProperty, value);
            Entry.TextColor = value;
        }
    }

    public Color EntryBackgroundColor
    {
        get => (Color)GetValue(EntryBackgroundColorProperty);
        set
        {
            SetValue(EntryBackgroundColorProperty, value);
            Entry.BackgroundColor = value;
        }
    }

    public Color PlaceholderColor
    {
        get => (Color)GetValue(PlaceholderColorProperty);
        set
        {
            SetValue(PlaceholderColorProperty, value);
            Entry.PlaceholderColor = value;
        }
    }

    public double FontSize
    {
        get => (double)GetValue(FontSizeProperty);
        set
        {
            SetValue(FontSizeProperty, value);
            Entry.FontSize = value;
        }
    }

    public string FontFamily
    {
        get => (string)GetValue(FontFamilyProperty);
        set
        {
            SetValue(FontFamilyProperty, value);
            Entry.FontFamily = value;
        }
    }

    public Color EyeColor
    {
        get => (Color)GetValue(EyeColorProperty);
        set
        {
            SetValue(EyeColorProperty, value);
            // Reads the value back through the getter rather than using value, so IconColor
            // matches what the bindable property holds.
            IconColor = EyeColor;
        }
    }
    
    public string Placeholder
    {
        get => (string)GetValue(PlaceholderProperty);
        set
        {
            SetValue(PlaceholderProperty, value);
            Entry.Placeholder = value;
        }
    }

    public PasswordEntry()
    {
        InitializeComponent();
        // Starts masked, which pairs with the Eye icon in the same way SeePassword_OnClicked pairs
        // them.
        IsPassword = true;
        EyeIcon = FontAwesomeIcons.Eye;
        // Stays hidden until PasswordEntry_TextChanged sees text that is not blank.
        SeePassword.IsVisible = false;

        // 设置控件外观
        Entry.BackgroundColor = EntryBackgroundColor;
        Entry.PlaceholderColor = PlaceholderColor;
        Entry.Placeholder = Placeholder;
        Entry.FontSize = FontSize;
        Entry.TextColor = TextColor;
        IconColor = EyeColor;
        Entry.FontFamily = FontFamily;
        // The property callbacks run only when a value changes, so defaults such as the "Password"
        // placeholder or size 20.0 reach Entry only through these copies.
        Entry.Text = Text;

        // 绑定事件
        Entry.Completed += (sender, args) => { Completed?.Invoke(sender, args); };
        // The null-conditional call means nothing happens when no one has subscribed to the
        // control's own event.
        Entry.TextChanged += (sender, args) => { TextChanged?.Invoke(sender, args); };
    }

    // 属性改变处理方法
    static void ChangeText(BindableObject bindable, object oldValue, object newValue)
    {
        // A null value clears the text in Entry too.
        if (bindable is PasswordEntry control)
            control.Text = (string)newValue;
    }

    static void ChangeTextColor(BindableObject bindable, object oldValue, object newValue)
    {
        // A null or non-Color value fails the pattern, so Entry keeps its previous text color.
        if (bindable is PasswordEntry control && newValue is Color color)
            control.TextColor = color;
    }

    static void ChangeEntryBackgroundColor(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is PasswordEntry control && newValue is Color color)
            control.EntryBackgroundColor = color;
    }

    static void ChangePlaceholderColor(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is PasswordEntry control && newValue is Color color)
            control.PlaceholderColor = color;
    }

    static void ChangeFontSize(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is PasswordEntry control && newValue is double size)
            control.FontSize = size;
    }

    static void ChangeFontFamily(BindableObject bindable, object oldValue, object newValue)
    {
        // A null family fails the string pattern, so clearing FontFamily leaves Entry's font
        // unchanged.
        if (bindable is PasswordEntry control && newValue is string family)
            control.FontFamily = family;
    }

    static void ChangePlaceholder(BindableObject bindable, object oldValue, object newValue)
    {
        // Likewise a null Placeholder leaves Entry's old placeholder in place.
        if (bindable is PasswordEntry control && newValue is string text)
            control.Placeholder = text;
    }

    static void ChangeEyeColor(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is PasswordEntry control && newValue is Color color)
            control.EyeColor = color;
    }

    // 文本改变事件处理
    private void PasswordEntry_TextChanged(object? sender, EventArgs e)
    {
        // 根据是否有输入内容显示/隐藏查看密码按钮
        SeePassword.IsVisible = !string.IsNullOrWhiteSpace(Entry.Text);
        // Whitespace-only input such as three spaces keeps the button hidden. Writing Text updates
        // the bindable property so a TwoWay binding pushes the typed text out, and its setter
        // assigns the same string back to Entry.Text.
        Text = Entry.Text; // 更新绑定属性
    }

    // 切换密码可见性
    private void SeePassword_OnClicked(object? sender, EventArgs e)
    {
        // Goes through the generated property, so PropertyChanged is raised for IsPassword.
        IsPassword = !IsPassword;
        // The icon shows the action on offer: Eye while masked, EyeSlash while the text is
        // revealed.
        EyeIcon = IsPassword ? FontAwesomeIcons.Eye : FontAwesomeIcons.EyeSlash;
    }

    // 属性变更通知
    [ObservableProperty] private bool _isPassword;
    /// <summary>
    /// Marked null! because the constructor assigns EyeIcon right after InitializeComponent.
    /// </summary>
    [ObservableProperty] private string _eyeIcon = null!;
    /// <summary>
    /// Set in the constructor from EyeColor and again each time the EyeColor setter runs.
    /// </summary>
    [ObservableProperty] private Color _iconColor = null!;
}
