/*
 * Scans for Wi-Fi networks through the given ESP device each time the page appears or the rescan
 * button is pressed, and shows the results in a bound list. Each scan polls until the listener
 * reports a result or an error, or until 20 seconds pass. Picking one network opens a password
 * popup. If a password comes back, the page raises WiFiSelected with the SSID, password and signal
 * strength, then leaves. IsScanning and IsNotScanning are always set as opposites so the view can
 * bind to either one.
 */
using System.ComponentModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Maui.Views;
using MauiEspProvisioning.I18nText;
using MauiEspProvisioning.Listeners;
using System.Collections.ObjectModel;
using PrirerenStd.I18n;
using SelneNix.Controls.Popup;
using MauiEspProvisioning.Popups;
using MauiEspProvisioning.ViewModels;

namespace MauiEspProvisioning.Pages;

[INotifyPropertyChanged]
public partial class WiFiSelectionPage : ContentPage
{
    [ObservableProperty] private string _wiFiScanText;
    [ObservableProperty] private string _noWiFiNetworkText;
    [ObservableProperty] private string _acceptContactAccessText;
    [ObservableProperty] private bool _isScanning;
    [ObservableProperty] private bool _isNotScanning;
    private readonly EspDevice _currentDevice;
    public event Action<string, string, int> WiFiSelected;

    public ObservableCollection<WiFiAccessPointViewModel> AvailableWiFiAccessPoints { get; set; } = new();
    private  readonly TimeSpan _scanTimeOut = TimeSpan.FromSeconds(20);

    
    public WiFiSelectionPage(EspDevice currentDevice)
    {
        _currentDevice = currentDevice;
        InitializeComponent();
        ReloadI18N();
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();

        await ScanWiFiNetworks();
    }

    private void ReloadI18N()
    {
        WiFiScanText = SimpleI18nProvider.Instance.GetText<MauiEspProvisioningText>().BlePairing_WiFiScan;
        NoWiFiNetworkText = SimpleI18nProvider.Instance.GetText<MauiEspProvisioningText>().NoWiFiNetwork;
        AcceptContactAccessText = SimpleI18nProvider.Instance.GetText<MauiEspProvisioningText>().AcceptContactAccess;
    }


    private async Task ScanWiFiNetworks()
    {
        IsScanning = true;
        IsNotScanning = false;
        var wiFis = new List<WiFiAccessPoint>();

        var waitingForScan = true;
        var startScanTime = DateTime.Now;
        string errorMessage = null;
        
        // The listener callbacks write to the captured locals above, and the loop below reads
        // them. If the device never answers, wiFis stays the empty list, so the "no network" popup
        // is shown.
        _currentDevice.ScanNetworks(new WiFiScanListener(list =>
        {
            wiFis = list;
            waitingForScan = false;
        }, er =>
        {
            // The ?. yields null when there is no inner exception, which concatenates as empty
            // text.
            errorMessage = er.Message + "\n" + er.InnerException?.Message + "\n";
            waitingForScan = false;
        }));
        // Polls every 200 ms. With a 20 s limit this is at most about 100 checks.
        while (waitingForScan && DateTime.Now - startScanTime < _scanTimeOut)
        {
            await Task.Delay(200);
        }

        if (!string.IsNullOrWhiteSpace(errorMessage))
        {
            await this.ShowPopupMessageAsync(errorMessage, false);
        }
        
        AvailableWiFiAccessPoints.Clear();
        if (wiFis.Count == 0)
        {
            await this.ShowPopupMessageAsync(NoWiFiNetworkText + ". " + AcceptContactAccessText + ".", false);
        }
        
        foreach (var accessPoint in wiFis)
        {
            AvailableWiFiAccessPoints.Add(WiFiAccessPointViewModel.FromModel(accessPoint));
        }

        IsScanning = false;
        IsNotScanning = true;
    }

    private async void ReScanButton_OnClicked(object sender, EventArgs e)
    {
        // Reads the backing field, so clicks that arrive while a scan is running are ignored.
        if (_isScanning)
        {
            return;
        }
        await ScanWiFiNetworks();
    }

    private async void SelectableItemsView_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Only a single selection goes on. A cleared selection has a count of 0 and returns here.
        if (e.CurrentSelection.Count != 1)
        {
            return;
        }

        if (e.CurrentSelection[0] is not WiFiAccessPointViewModel selectedAccessPoint ||
            string.IsNullOrEmpty(selectedAccessPoint.Ssid))
        {
            return;
        }

        var popup = new EnterPasswordPopup(selectedAccessPoint.Ssid);
        var result = await this.ShowPopupAsync(popup);
        // A popup closed without a string result, for example by cancelling, ends the handler and
        // keeps the page open.
        if (result is not string password) return;
        // With Task.Run, this token only stops a handler that has not started within 10 s. It does
        // not stop one that is already running.
        var cts = new CancellationTokenSource(TimeSpan.FromSeconds(10));
        await Task.Run((() => { WiFiSelected?.Invoke(selectedAccessPoint.Ssid, password, selectedAccessPoint.Rssi); }), cts.Token);

        await Navigation.PopAsync();
            
    }
}
