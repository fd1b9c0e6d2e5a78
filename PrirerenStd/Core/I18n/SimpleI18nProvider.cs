namespace PrirerenStd.I18n
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Reflection;

    using Newtonsoft.Json;

    /// <summary>
    /// Texts of the text tables: classes of string fields generated from i18ntext/&lt;Table&gt;.&lt;language&gt;.json, whose
    /// JSON (key to text) is embedded in the table's assembly. Texts are in the current culture's language when the app
    /// offers it; a language with no table or no entry for a key takes the table's fallback language (English), and a
    /// key found nowhere is its own text.
    /// </summary>
    public class SimpleI18nProvider
    {
        public static SimpleI18nProvider Instance { get; } = new SimpleI18nProvider();

        private readonly ConcurrentDictionary<(Type, string), Dictionary<string, string>> _tables = new ConcurrentDictionary<(Type, string), Dictionary<string, string>>();

        private readonly ConcurrentDictionary<(Type, string), object> _texts = new ConcurrentDictionary<(Type, string), object>();

        private readonly ConcurrentDictionary<Type, string> _fallbacks = new ConcurrentDictionary<Type, string>();

        private string[] _languages = Array.Empty<string>();

        private Type[] _textTables = Array.Empty<Type>();

        /// <summary>
        /// Sets the languages the app offers (none: any) and the text tables it names.
        /// </summary>
        public void Initialize(string[] languages, Type[] textTables)
        {
            this._languages = languages;
            this._textTables = textTables;
            this._texts.Clear();
        }

        /// <summary>
        /// The table with its texts in the current language.
        /// </summary>
        public T GetText<T>() where T : new()
        {
            return (T)this._texts.GetOrAdd((typeof(T), this.CurrentLanguage()), key =>
            {
                object texts = new T();
                foreach (FieldInfo field in typeof(T).GetFields(BindingFlags.Public | BindingFlags.Instance).Where(f => f.FieldType == typeof(string)))
                {
                    field.SetValue(texts, this.Translate(typeof(T), key.Item2, field.Name));
                }

                return texts;
            });
        }

        /// <summary>
        /// The text of a key of the table named textTableName (one given to Initialize), in a language.
        /// </summary>
        public string TranslateText(string languageCode, string textTableName, string key)
        {
            Type? table = this._textTables.FirstOrDefault(t => t.Name == textTableName);
            return table == null ? key : this.Translate(table, languageCode, key);
        }

        private string CurrentLanguage()
        {
            return CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
        }

        private string Translate(Type table, string language, string key)
        {
            string fallback = this._fallbacks.GetOrAdd(table, t =>
                t.GetInterface("I18nTextFallbackLanguage")?.GetProperty("FallBackLanguage")?.GetValue(Activator.CreateInstance(t)) as string ?? "en");
            if (this._languages.Length > 0 && !this._languages.Contains(language))
            {
                language = fallback;
            }

            return this.Table(table, language).GetValueOrDefault(key) ?? this.Table(table, fallback).GetValueOrDefault(key) ?? key;
        }

        private Dictionary<string, string> Table(Type table, string language)
        {
            return this._tables.GetOrAdd((table, language), _ =>
            {
                string suffix = $"{table.Name}.{language}.json";
                string? name = table.Assembly.GetManifestResourceNames().FirstOrDefault(n => n == suffix || n.EndsWith("." + suffix));
                if (name == null)
                {
                    return new Dictionary<string, string>();
                }

                using var reader = new StreamReader(table.Assembly.GetManifestResourceStream(name)!);
                return JsonConvert.DeserializeObject<Dictionary<string, string>>(reader.ReadToEnd()) ?? new Dictionary<string, string>();
            });
        }
    }
}
