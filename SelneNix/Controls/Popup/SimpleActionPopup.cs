/*
 * Shows a message in a popup whose visible buttons depend on a PopupType, with button captions
 * taken from localized text. The popup closes with a PopupResult for the confirming button, or
 * null for cancel. The constructor sets the captions and button flags once, OnParentSet limits the
 * width to the parent page, and the click handlers turn the type into a result.
 */
using System.ComponentModel;
using CommunityToolkit.Mvvm.ComponentModel;
using PrirerenStd.I18n;
using SelneNix.Enums;
using SelneNix.I18nText;
using SelneNix.Utils;
using Microsoft.Maui.Controls.Xaml;
using Page = Microsoft.Maui.Controls.Page;

// ReSharper disable InconsistentNaming

namespace SelneNix.Controls.Popup;

[INotifyPropertyChanged]
public partial class SimpleActionPopup : CommunityToolkit.Maui.Views.Popup
{
    [ObservableProperty]
    private PopupType _popupType;
    
    [ObservableProperty]
    private string _okText;
    
    [ObservableProperty]
    private string _yesText;
    
    [ObservableProperty]
    private string _deleteText;
    
    [ObservableProperty]
    private string _cancelText;
    
    [ObservableProperty]
    private string _noText;
    
    [ObservableProperty]
    private bool _showCancelButton;
    
    [ObservableProperty]
    private bool _showNoButton;
    
    
    [ObservableProperty]
    private bool _showOkButton;
    
    [ObservableProperty]
    private bool _showYesButton;
    
    [ObservableProperty]
    private bool _showDeleteButton;
    
    public SimpleActionPopup(string message, PopupType popupType = PopupType.OkCancel)
    {
        InitializeComponent();
        ReloadI18N();
        Message = message;
        PopupType = popupType;
        // Cancel shows for OkCancel and DeleteCancel, YesNo shows No in its place, and Ok shows a
        // single button.
        ShowCancelButton = popupType is PopupType.OkCancel or PopupType.DeleteCancel;
        ShowOkButton = popupType is PopupType.OkCancel or PopupType.Ok;
        ShowYesButton = popupType is PopupType.YesNo;
        ShowNoButton = popupType is PopupType.YesNo;
        ShowDeleteButton = popupType is PopupType.DeleteCancel;
        CanBeDismissedByTappingOutsideOfPopup = true;
    }

    private void ReloadI18N()
    {
        OkText       = SimpleI18nProvider.Instance.GetText<SelneNixText>().Ok;
        CancelText   = SimpleI18nProvider.Instance.GetText<SelneNixText>().Cancel;
        YesText      = SimpleI18nProvider.Instance.GetText<SelneNixText>().Yes;
        DeleteText   = SimpleI18nProvider.Instance.GetText<SelneNixText>().Delete;
        NoText       = SimpleI18nProvider.Instance.GetText<SelneNixText>().No;
    }
    
    [ObservableProperty]
    private string _message = string.Empty;
    
    private readonly int _widthMargin = 60;
    
    
    protected override void OnParentSet()
    {
        base.OnParentSet();
        Page? parentPage = this.GetParentElement<Page>();
        
        if (parentPage != null)
        {
            // The width is the page width minus 60, so a 400-wide page gives at most 340; nothing
            // is capped when no parent page is found.
            MainBorder.MaximumWidthRequest = parentPage.Bounds.Width - _widthMargin;
            MessageLabel.MaximumWidthRequest = parentPage.Bounds.Width - _widthMargin;
        }
    }

    private void OkButton_OnClicked(object? sender, EventArgs e)
    {
        // The result follows PopupType and not the sender: YesNo gives Yes, DeleteCancel gives
        // Delete, and Ok or OkCancel give Ok.
        PopupResult result = PopupType switch
            {
                PopupType.YesNo => PopupResult.Yes,
                PopupType.DeleteCancel => PopupResult.Delete,
                _ => PopupResult.Ok,
            };
        Close(result);
    }

    private void CancelButton_OnClicked(object? sender, EventArgs e)
    {
        // Cancel closes with null rather than a PopupResult, so callers must read null as
        // declined.
        Close(null);
    }
}
