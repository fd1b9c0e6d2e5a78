/*
 * Wi-Fi password prompt for a given SSID that hands the typed text back as its result, or none on
 * cancel. Localized labels feed observable properties bound by the view, and the border's width
 * follows the hosting page once the popup is parented. Tapping outside never dismisses it.
 */
using System;
using CommunityToolkit.Maui.Views;
using CommunityToolkit.Mvvm.ComponentModel;
using PrirerenStd.I18n;
using SelneNix.Controls.NeoControls;
using SelneNix.I18nText;
using SelneNix.Utils;
using Page = Microsoft.Maui.Controls.Page;

namespace MauiEspProvisioning.Popups;

[INotifyPropertyChanged]
public partial class EnterPasswordPopup : Popup
{
    private readonly int _widthMargin = 60;

    public EnterPasswordPopup(string ssid)
    {
        InitializeComponent();

        ReloadI18N();

        SsidLabel.Text = ssid;
        // Only Cancel, OK or the entry's completion can close the popup.
        CanBeDismissedByTappingOutsideOfPopup = false;

        PasswordEntry.Completed += PasswordEntry_Completed;
    }

    private void PasswordEntry_Completed(object sender, EventArgs e)
    {
        // Pressing Enter on blank or whitespace text keeps the popup open; the OK button has no
        // such check.
        if (!string.IsNullOrWhiteSpace(PasswordEntry.Text))
        {
            Close(PasswordEntry.Text);
        }
    }

    private void ReloadI18N()
    {
        PasswordText = SimpleI18nProvider.Instance.GetText<SelneNixText>().Password;
        OkText = SimpleI18nProvider.Instance.GetText<SelneNixText>().Ok;
        CancelText = SimpleI18nProvider.Instance.GetText<SelneNixText>().Cancel;
    }

    protected override void OnParentSet()
    {
        base.OnParentSet();

        var page = this.GetParentElement<Page>();
        if (page != null)
        {
            // A 400-wide page gives a 340-wide border; with no parent page, the width from XAML
            // stays.
            MainBorder.WidthRequest = page.Bounds.Width - _widthMargin;
        }
    }

    [ObservableProperty] private string _passwordText;
    [ObservableProperty] private string _okText;
    [ObservableProperty] private string _cancelText;

    private void CancelButton_OnClicked(object sender, EventArgs e)
    {
        // No argument, so the awaited result is null.
        Close();
    }

    private void OkButton_OnClicked(object sender, EventArgs e)
    {
        Close(PasswordEntry.Text);
    }
}
