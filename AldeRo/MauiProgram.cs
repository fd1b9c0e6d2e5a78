/*
 * Builds the MAUI application at startup: it registers App, the toolkit and library extensions,
 * two UI languages with their text tables, fonts and a hybrid web view handler. Before building,
 * it stores the pairing, pairing-token and transaction settings through the shared configuration
 * provider, then adjusts the transaction timing values and saves them.
 */
using CommunityToolkit.Maui;
using PrirerenStd.Configuration;
using SelneNix.Configuration;
using AldeRo.I18nText;

namespace AldeRo;

public static class MauiProgram
{
	public static MauiApp CreateMauiApp()
	{
		var builder = MauiApp.CreateBuilder()
			.UseMauiApp<App>()
			.UseMauiCommunityToolkit()
			.UseNeoControls()
			.UseSelneNix()
			.UsePublicTransactionKey("<PUBLIC_TRANSACTION_KEY>")
			.UseLanguages(["en", "fr"], [typeof(MauiEspProvisioning.I18nText.MauiEspProvisioningText), typeof(SelneNix.I18nText.SelneNixText), typeof(AldeRoText)])
			.ConfigureFonts(fonts =>
			{
				// The second argument is the alias that markup uses to refer to each font file.
				fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
				fonts.AddFont("OpenSans-Semibold.ttf", "OpenSansSemibold");
				fonts.AddFont("Poppins-Medium.ttf", "Poppins");
				fonts.AddFont("fa-brands-400.ttf", "FaBrandIcons");
				fonts.AddFont("fa-regular-400.ttf", "FaRegularIcons");
				fonts.AddFont("fa-solid-900.ttf", "FaSolidIcons");
			})
			.ConfigureMauiHandlers(handlers =>
			{
				// Maps the library's HybridWebView control to its platform handler, so the control
				// can be displayed.
				handlers.AddHandler(typeof(SelneNix.Controls.HybridWebViews.HybridWebView), typeof(SelneNix.Platforms.Handlers.HybridWebViewHandler));
			});

		var mauiTransactionConfiguration = new MauiTransactionConfiguration()
		{
			ApplicationEndpointId = "userApp_lorbemexConnect",
			AllowPublicRegister = true,
			ApplicationAuthenticationUrl = "https://auth.pool.example",
			PreSalt = "<PRE_SALT>",
			PostSalt = "<POST_SALT>"
		};

		var blePairingConfiguration = new BlePairingConfiguration()
		{
			BlePairingUrl = "https://pairing.pool.example"
		};
		// Each configuration is set and then saved.
		ConfigurationProvider.Instance.SetConfiguration(blePairingConfiguration);
		ConfigurationProvider.Instance.SaveConfiguration<BlePairingConfiguration>();

		var pairingAccessTokenConfiguration = new PairingAccessTokenConfiguration()
		{
			Token = "<PAIRING_ACCESS_TOKEN>"
		};
		ConfigurationProvider.Instance.SetConfiguration(pairingAccessTokenConfiguration);
		ConfigurationProvider.Instance.SaveConfiguration<PairingAccessTokenConfiguration>();

		ConfigurationProvider.Instance.SetConfiguration(mauiTransactionConfiguration);
		ConfigurationProvider.Instance.SaveConfiguration<MauiTransactionConfiguration>();

		// Read only after the transaction configuration above is saved; both timing fields become
		// 86400 (24 * 60 * 60) before saving again.
		var transactionConfiguration = ConfigurationProvider.Instance.GetConfiguration<PrirerenStd.Security.Transaction.Configuration.TransactionConfiguration>();
		transactionConfiguration.FutureTime = 24 * 60 * 60;
		transactionConfiguration.ExpirationTime = 24 * 60 * 60;
		ConfigurationProvider.Instance.SaveConfiguration<PrirerenStd.Security.Transaction.Configuration.TransactionConfiguration>();

		return builder.Build();
	}
}
