/*
 * Usage figures arrive as megabyte strings. Each computed property parses its string with the
 * invariant culture, so a dot is the decimal separator, and converts it to bytes. For example,
 * "2.5" becomes 2,500,000. A null string gives null, while text that is not a number throws when
 * the property is read.
 */
using System.Globalization;
using DrariRen.Helpers;
using Newtonsoft.Json;

namespace DrariRen.Model
{
    public class Usage
    {
        [JsonProperty("volume")]
        public string VolumeString { get; set; }
        public long? Volume => VolumeString == null ? null : BytesConversionHelper.FromMegaBytesToBytes(double.Parse(VolumeString, CultureInfo.InvariantCulture));

        [JsonProperty("volume_rx")]
        public string VolumeRxString { get; set; }
        public long? VolumeRx => VolumeRxString == null ? null : BytesConversionHelper.FromMegaBytesToBytes(double.Parse(VolumeRxString, CultureInfo.InvariantCulture));

        [JsonProperty("volume_tx")]
        public string VolumeTxString { get; set; }
        public long? VolumeTx => VolumeTxString == null ? null : BytesConversionHelper.FromMegaBytesToBytes(double.Parse(VolumeTxString, CultureInfo.InvariantCulture));
    }
}
