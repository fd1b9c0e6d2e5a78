// Build seam until part 010 (MauiEspProvisioning, the Bluetooth provisioning) has its project: WebViewPage opens
// this page for the web application's "PairingBle" action. AldeRo.csproj compiles it only while
// 010_MauiEspProvisioning/MauiEspProvisioning.csproj is absent, and references that project once it exists.
// It provisions nothing: it says so.
namespace MauiEspProvisioning.Pages;

public class EspProvisioningPage : ContentPage
{
    public EspProvisioningPage(string gatewaySerialNumber, bool isInternetCheckNeeded)
    {
        Content = new Label { Text = $"Bluetooth provisioning of {gatewaySerialNumber} is not in this build." };
    }

#pragma warning disable CS0067 // nothing is provisioned, so it never finishes
    public event Action<bool>? ProvisioningFinished;
#pragma warning restore CS0067
}
