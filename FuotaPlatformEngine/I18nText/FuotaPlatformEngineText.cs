/*
 * A typed table of localized strings for the Toolbelt Blazor I18nText library. Each public field
 * holds the text for the key of the same name, English is the fallback language, and the indexer
 * looks a field up by key through GetFieldValue. The feature fields follow the Type_Member and
 * Type_Member_Description pattern.
 */
using Toolbelt.Blazor.I18nText;
using Toolbelt.Blazor.I18nText.Interfaces;

namespace FuotaPlatformEngine.I18nText
{
    public class FuotaPlatformEngineText : I18nTextFallbackLanguage, I18nTextLateBinding, I18nTextTableHash
    {
        string I18nTextTableHash.Hash => "9uxcv0alln";
        string I18nTextFallbackLanguage.FallBackLanguage => "en";

        public string Creation;
        public string End;
        /// <summary>
        /// FuotaInitializeParameter pairs this class with FuotaPlatformFeature, so these field
        /// names line up with that feature's five members and their descriptions.
        /// </summary>
        public string FuotaPlatformFeature;
        public string FuotaPlatformFeature_EditUpdateReferences;
        public string FuotaPlatformFeature_EditUpdateReferences_Description;
        public string FuotaPlatformFeature_EditUpdatesManagement;
        public string FuotaPlatformFeature_EditUpdatesManagement_Description;
        public string FuotaPlatformFeature_EditUsersManagement;
        public string FuotaPlatformFeature_EditUsersManagement_Description;
        public string FuotaPlatformFeature_ViewUpdatesManagement;
        public string FuotaPlatformFeature_ViewUpdatesManagement_Description;
        public string FuotaPlatformFeature_ViewUsersManagement;
        public string FuotaPlatformFeature_ViewUsersManagement_Description;
        public string NoUpdateRequest;
        public string Start;

        public string this[string key] => this.GetFieldValue(key);
    }
}
