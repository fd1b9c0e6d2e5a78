/*
 * Shows a message in a popup with an optional localized OK button: the constructor fills the
 * observable properties, the width is capped once a parent page is found, and the OK button closes
 * the popup.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Maui.Views;
using PrirerenStd.I18n;
using SelneNix.Utils;
using SelneNix.I18nText;
using Microsoft.Maui.Layouts;

namespace SelneNix.Controls.Popup;

[INotifyPropertyChanged]
public partial class SimplePopup : CommunityToolkit.Maui.Views.Popup, INotifyPropertyChanged
{
    [ObservableProperty]
    private bool _showOkButton;

    [ObservableProperty]
    private string _okText;

    [ObservableProperty]
    private string _message = string.Empty;
    /// <summary>
    /// Subtracted from the page width, so a 400-wide page caps the border and label at 340.
    /// </summary>
    private readonly int _widthMargin = 60;
    public SimplePopup(string message, bool showOkButton = false)
    {
        InitializeComponent();
        ReloadI18N();
        OkText = SimpleI18nProvider.Instance.GetText<SelneNixText>().Ok;
        Message = message;
        ShowOkButton = showOkButton;
        CanBeDismissedByTappingOutsideOfPopup = true;
    }

    private void ReloadI18N()
    {
        OkText = SimpleI18nProvider.Instance.GetText<SelneNixText>().Ok;
    }

    protected override void OnParentSet()
    {
        base.OnParentSet();
        // The width is set here rather than in the constructor because the parent page can only be
        // found once the popup has a parent.
        if (this.GetParentElement<Microsoft.Maui.Controls.Page>() is { } page)
        {
            MainBorder.MaximumWidthRequest = page.Bounds.Width - _widthMargin;
            MessageLabel.MaximumWidthRequest = page.Bounds.Width - _widthMargin;
        }
    }

    private void OkButton_OnClicked(object sender, EventArgs e)
    {
        Close();
    }
}
