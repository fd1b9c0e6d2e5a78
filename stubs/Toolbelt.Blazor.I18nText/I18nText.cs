// Stand-in for the Toolbelt.Blazor.I18nText package (not served here): only the interfaces and the
// GetFieldValue extension that the project's text classes use.
namespace Toolbelt.Blazor.I18nText.Interfaces
{
    /// <summary>The language whose texts are used where a table lacks one.</summary>
    public interface I18nTextFallbackLanguage
    {
        string FallBackLanguage { get; }
    }

    /// <summary>Texts looked up by key at run time.</summary>
    public interface I18nTextLateBinding
    {
        string this[string key] { get; }
    }

    /// <summary>The hash that names the text table.</summary>
    public interface I18nTextTableHash
    {
        string Hash { get; }
    }
}

namespace Toolbelt.Blazor.I18nText
{
    public static class I18nTextExtensions
    {
        /// <summary>
        /// The text of the public field named by the key; the key itself when there is no such field or it is unset.
        /// </summary>
        public static string GetFieldValue(this object textTable, string key)
        {
            return textTable.GetType().GetField(key)?.GetValue(textTable) as string ?? key;
        }
    }
}
