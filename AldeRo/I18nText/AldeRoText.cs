using Toolbelt.Blazor.I18nText;
using Toolbelt.Blazor.I18nText.Interfaces;

namespace AldeRo.I18nText;

/// <summary>
/// A class providing static type access of each field of the "AldeRoText" component.
/// </summary>
public class AldeRoText : I18nTextFallbackLanguage, I18nTextLateBinding, I18nTextTableHash
{
	/// <summary>
	/// This is unique to the "I18nText" source file, and is linked to translated texts.
	/// </summary>
	string I18nTextTableHash.Hash => "mcnjcx48vg";

	/// <summary>
	/// English is the fallback, so a French table missing an entry shows the English text instead.
	/// </summary>
	string I18nTextFallbackLanguage.FallBackLanguage => "en";

	/// <summary>
	/// This email address is already used.
	/// </summary>
	public string EmailAlreadyExist;

	/// <summary>
	/// This email address is already used.
	/// </summary>
	public string EmailAlreadyExistSendRequest;

	/// <summary>
	/// An error has occurred.
	/// </summary>
	public string InternalServerError;

	/// <summary>
	/// Please check your email and password.
	/// </summary>
	public string Login_BadCredentials;

	/// <summary>
	/// Login
	/// </summary>
	public string Login_Connection;

	/// <summary>
	/// Register
	/// </summary>
	public string Login_DoRegister;

	/// <summary>
	/// Forgot your password ?
	/// </summary>
	public string Login_ForgotPassword;

	/// <summary>
	/// Password reset
	/// </summary>
	public string Login_ForgotPasswordTitle;

	/// <summary>
	/// I connect
	/// </summary>
	public string Login_I_Connect;

	/// <summary>
	/// Login failed
	/// </summary>
	public string Login_LoginFailed;

	/// <summary>
	/// or
	/// </summary>
	public string Login_Or;

	/// <summary>
	/// Register
	/// </summary>
	public string Login_Register;

	/// <summary>
	/// Request an account
	/// </summary>
	public string Login_RegisterTitle;

	/// <summary>
	/// Reset
	/// </summary>
	public string Login_ResetPassword;

	/// <summary>
	/// Email
	/// </summary>
	public string Mail;

	/// <summary>
	/// Password
	/// </summary>
	public string Password;

	/// <summary>
	/// Verify password
	/// </summary>
	public string PasswordConfirmation;

	/// <summary>
	/// Please enter a valid email address.
	/// </summary>
	public string Register_InvalidEmailFormat;

	/// <summary>
	/// Registration failed
	/// </summary>
	public string Register_RegisterFailed;

	/// <summary>
	/// Your email address is not authorized for the server. Please contact your administrator.
	/// </summary>
	public string Register_RestrictedAccess;

	/// <summary>
	/// The server do not accept public account. Please contact your device manufacturer.
	/// </summary>
	public string Register_RestrictedAccess_ContactManufacturer;

	/// <summary>
	/// Reset failed
	/// </summary>
	public string Reset_ResetFailed;

	/// <summary>
	/// If the email address is valid, you will receive a mail with a link to reset your password.
	/// </summary>
	public string ResetPasswordSent;

	/// <summary>
	/// Indexer to make it possible to access fields of this interface using a string indexer.
	/// </summary>
	public string this[string key]
	{
		// Lookup is by field name. Fields such as EmailAlreadyExist and
		// EmailAlreadyExistSendRequest are separate keys even where their English text matches, so
		// each needs its own translation. Fields are null until the library loads the table for
		// the active language. Renaming a field changes its key, and the French entry for it must
		// be renamed with it.
		get { return this.GetFieldValue(key); }
	}
}
