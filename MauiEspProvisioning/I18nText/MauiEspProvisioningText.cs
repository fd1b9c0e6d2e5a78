using Toolbelt.Blazor.I18nText;
using Toolbelt.Blazor.I18nText.Interfaces;

namespace MauiEspProvisioning.I18nText;

/// <summary>
/// A class providing static type access of each field of the "MauiEspProvisioningText" component.
/// </summary>
public class MauiEspProvisioningText : I18nTextFallbackLanguage, I18nTextLateBinding, I18nTextTableHash
{
	/// <summary>
	/// This is unique to the "I18nText" source file, and is linked to translated texts.
	/// </summary>
	string I18nTextTableHash.Hash => "utbe8uwse3";

	/// <summary>
	/// When the current language has no table or no entry for a key, texts come from the English
	/// table. The languages are the "en" and "fr" set passed to UseLanguages.
	/// </summary>
	string I18nTextFallbackLanguage.FallBackLanguage => "en";

	/// <summary>
	/// Accept contact access
	/// </summary>
	public string AcceptContactAccess;

	/// <summary>
	/// Apply WiFi configuration
	/// </summary>
	public string BlePairing_ApplyWiFiConfiguration;

	/// <summary>
	/// Check internet configuration
	/// </summary>
	public string BlePairing_CheckInternetConfiguration;

	/// <summary>
	/// Check permission
	/// </summary>
	public string BlePairing_CheckPermission;

	/// <summary>
	/// Confirm WiFi configuration
	/// </summary>
	public string BlePairing_ConfirmWiFiConfiguration;

	/// <summary>
	/// Device connection
	/// </summary>
	public string BlePairing_DeviceConnection;

	/// <summary>
	/// Select a device
	/// </summary>
	public string BlePairing_SelectDevice;

	/// <summary>
	/// Send WiFi configuration
	/// </summary>
	public string BlePairing_SendWiFiConfiguration;

	/// <summary>
	/// Start provisioning
	/// </summary>
	public string BlePairing_StartProvisioning;

	/// <summary>
	/// Completed
	/// </summary>
	public string BlePairing_Success;

	/// <summary>
	/// WiFi scan
	/// </summary>
	public string BlePairing_WiFiScan;

	/// <summary>
	/// Device is not initialized
	/// </summary>
	public string BlePairingError_DeviceNotInitialized;

	/// <summary>
	/// No device found
	/// </summary>
	public string BlePairingError_NoDeviceFound;

	/// <summary>
	/// No permission
	/// </summary>
	public string BlePairingError_NoPermission;

	/// <summary>
	/// Bluetooth seems not available
	/// </summary>
	public string BlePairingError_NotAvailable;

	/// <summary>
	/// Provisioning has failed
	/// </summary>
	public string BlePairingError_ProvisioningFailed;

	/// <summary>
	/// Failed to apply the WiFi credentials.
	/// </summary>
	public string BlePairingEspError_FailedToApplyCredentials;

	/// <summary>
	/// Failed to create the session
	/// </summary>
	public string BlePairingEspError_FailedToCreateSession;

	/// <summary>
	/// Failed to get WiFi networks
	/// </summary>
	public string BlePairingEspError_FailedToGetWiFiNetworks;

	/// <summary>
	/// Failed to get wifi status.
	/// </summary>
	public string BlePairingEspError_FailedToGetWiFiStatus;

	/// <summary>
	/// Failed to send WiFi credentials.
	/// </summary>
	public string BlePairingEspError_FailedToSendCredentials;

	/// <summary>
	/// Failed to send scan command.
	/// </summary>
	public string BlePairingEspError_FailedToSendScanCommand;

	/// <summary>
	/// Internet connection failed
	/// </summary>
	public string BlePairingEspError_InternetVerificationFailed;

	/// <summary>
	/// Unabled to get internet connection information : Bluetooth communication failure
	/// </summary>
	public string BlePairingEspError_InternetVerificationFailed_BluetoothCommunicationFailure;

	/// <summary>
	/// Unabled to get internet connection information : HTTP request error
	/// </summary>
	public string BlePairingEspError_InternetVerificationFailed_HttpRequestError;

	/// <summary>
	/// Unabled to get internet connection information : Internet connection information : Internal error
	/// </summary>
	public string BlePairingEspError_InternetVerificationFailed_InternalError;

	/// <summary>
	/// Unabled to get internet connection information : MQTT communication error
	/// </summary>
	public string BlePairingEspError_InternetVerificationFailed_MqttCommunicationError;

	/// <summary>
	/// Unabled to get internet connection information : NTP error
	/// </summary>
	public string BlePairingEspError_InternetVerificationFailed_NtpError;

	/// <summary>
	/// Unabled to get internet connection information : Internet connection information : Unknown
	/// </summary>
	public string BlePairingEspError_InternetVerificationFailed_Unkown;

	/// <summary>
	/// Please press the reset button on the device to continue
	/// </summary>
	public string BlePairingEspError_PushResetButton;

	/// <summary>
	/// Enabled bluetooth devices :
	/// </summary>
	public string BluetoothDeviceToChoose;

	/// <summary>
	/// Delete
	/// </summary>
	public string DeleteBluetooth;

	/// <summary>
	/// The following error(s) occurred :
	/// </summary>
	public string ErrorList;

	/// <summary>
	/// No WiFi network found.
	/// </summary>
	public string NoWiFiNetwork;

	/// <summary>
	/// Authentication failed
	/// </summary>
	public string ProvisionFailureReason_AuthFailed;

	/// <summary>
	/// Device is disconnected
	/// </summary>
	public string ProvisionFailureReason_DeviceDisconnected;

	/// <summary>
	/// Network not found
	/// </summary>
	public string ProvisionFailureReason_NetworkNotFound;

	/// <summary>
	/// Retry
	/// </summary>
	public string TryAgain;

	/// <summary>
	/// Unable to connect to device as the number of services is wrong. Please contact support and check if infrastucture is correctly provisionned on this Wi-Fi.
	/// </summary>
	public string WrongNumberOfServices;

	/// <summary>
	/// You have selected the wrong peripherique. Please try again and select a platform peripherique.
	/// </summary>
	public string WrongPeripherique;

	/// <summary>
	/// Indexer to make it possible to access fields of this interface using a string indexer.
	/// </summary>
	public string this[string key]
	{
		// The key is a field name such as "BlePairing_WiFiScan". The lookup goes by field name, so
		// renaming a field breaks string-based lookups and any translation entry keyed by the old
		// name. The fields above stay unset until the library fills them for the active language,
		// so reading them before that returns null. Each field's summary shows its English text,
		// and texts in other languages are matched by the same key through the table hash. That
		// hash belongs to this generated source, so edits to the fields or their keys must be made
		// in the text source and regenerated, or the hash and translations drift apart.
		get { return this.GetFieldValue(key); }
	}
}
