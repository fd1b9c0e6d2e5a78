using Toolbelt.Blazor.I18nText;
using Toolbelt.Blazor.I18nText.Interfaces;

namespace AldeRo.I18nText;

/// <summary>
/// A class providing static type access of each field of the "SelneNixText" component.
/// </summary>
public class SelneNixText : I18nTextFallbackLanguage, I18nTextLateBinding, I18nTextTableHash
{
	/// <summary>
	/// This is unique to the "I18nText" source file, and is linked to translated texts.
	/// </summary>
	string I18nTextTableHash.Hash => "85na8q3esr";

	/// <summary>
	/// English serves as the fallback for missing entries in other languages.
	/// </summary>
	string I18nTextFallbackLanguage.FallBackLanguage => "en";

	/// <summary>
	/// Cancel
	/// </summary>
	public string Cancel;

	/// <summary>
	/// Delete
	/// </summary>
	public string Delete;

	/// <summary>
	/// No
	/// </summary>
	public string No;

	/// <summary>
	/// Ok
	/// </summary>
	public string Ok;

	/// <summary>
	/// Password
	/// </summary>
	public string Password;

	/// <summary>
	/// Yes
	/// </summary>
	public string Yes;

	/// <summary>
	/// Indexer to make it possible to access fields of this interface using a string indexer.
	/// </summary>
	public string this[string key]
	{
		// Lookup is by field name. Password also exists in AldeRoText, but the two are separate
		// tables, each with its own translation.
		get { return this.GetFieldValue(key); }
	}
}
