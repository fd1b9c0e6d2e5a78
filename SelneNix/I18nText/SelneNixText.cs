/*
 * Holds the localized text for a few common UI words, filled in at run time by the Blazor I18nText
 * library, which falls back to English when no other language matches.
 */
namespace SelneNix.I18nText
{
    using System.Runtime.CompilerServices;
    using Toolbelt.Blazor.I18nText;
    using Toolbelt.Blazor.I18nText.Interfaces;

    public class SelneNixText : I18nTextFallbackLanguage, I18nTextLateBinding, I18nTextTableHash
    {
        
        public string Cancel;
        
        public string Delete;
        
        public string No;
        
        public string Ok;
        
        public string Password;
        
        public string Yes;
        
        string I18nTextTableHash.Hash => "wz5p79eqed";

        string I18nTextFallbackLanguage.FallBackLanguage => "en";

        /// <summary>
        /// Returns the field whose name equals the key, using the library's GetFieldValue helper.
        /// </summary>
        public string this[string key] => this.GetFieldValue(key);
    }
}
