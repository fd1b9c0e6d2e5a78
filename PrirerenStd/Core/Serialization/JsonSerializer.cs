/*
 * Wraps Newtonsoft's JsonConvert for one type, adding file reads and writes that go through the
 * string methods.
 */
namespace PrirerenStd.Serialization.Json
{
    using System.IO;

    using Newtonsoft.Json;

    /// <summary>
    /// Newtonsoft JSON for one type, honouring its JsonProperty and JsonIgnore attributes.
    /// </summary>
    public class JsonSerializer<T>
    {
        public string ToJsonString(T value, bool indented = false)
        {
            return JsonConvert.SerializeObject(value, indented ? Formatting.Indented : Formatting.None);
        }

        public T FromJsonString(string json)
        {
            // The ! only silences the nullable warning; the JSON text null still yields null.
            return JsonConvert.DeserializeObject<T>(json)!;
        }

        public T ReadObject(string filePath)
        {
            return this.FromJsonString(File.ReadAllText(filePath));
        }

        public void WriteObject(string filePath, T value)
        {
            // Written indented, replacing any existing file.
            File.WriteAllText(filePath, this.ToJsonString(value, true));
        }
    }
}
