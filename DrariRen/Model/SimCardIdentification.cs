/*
 * Stored pairing of a SIM's ICCID with its IMSI, registered with the database mapper.
 */
using PrirerenStdDatabase.Attributes;
using PrirerenStdDatabase.Entity;

namespace DrariRen.Model
{
    public class SimCardIdentification : IdbRevisionEntity
    {
        [IdbProperty("ic")]
        public string Iccid { get; set; }
        [IdbProperty("im")]
        public string Imsi { get; set; }
    }
}
