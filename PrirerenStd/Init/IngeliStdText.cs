namespace PrirerenStd.I18nText
{
    using Toolbelt.Blazor.I18nText;
    using Toolbelt.Blazor.I18nText.Interfaces;

    /// <summary>
    /// The framework's text table: the texts of BaseFeature, whose keys are "BaseFeature_&lt;value&gt;".
    /// </summary>
    public class IngeliStdText : I18nTextFallbackLanguage, I18nTextLateBinding
    {
        string I18nTextFallbackLanguage.FallBackLanguage => "en";

        public string BaseFeature;

        public string this[string key] => this.GetFieldValue(key);
    }
}
