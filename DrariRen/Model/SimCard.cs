/*
 * Stored SIM card row. Each property is saved under the short column key given in its attribute.
 * SimController keys ConsumptionPerMonth by "yyyy-MM" month strings and holds byte counts there,
 * as it does in TotalConsumption, which may be null. LastUpdateDate is set from UTC time.
 */
using System;
using System.Collections.Generic;
using PrirerenStdDatabase.Attributes;
using PrirerenStdDatabase.Entity;
using PrirerenStdDatabase.Enums;
using DrariRen.Enum;

namespace DrariRen.Model
{
    public class SimCard : IdbRevisionEntity
    {
        [IdbProperty("ic")]
        public string Iccid { get; set; }
        [IdbProperty("ed")]
        public DateTime ExpirationDate { get; set; }
        /// <summary>
        /// Compared with the current UTC month number (1 to 12) to decide whether the previous
        /// month's usage is refetched.
        /// </summary>
        [IdbProperty("pd")]
        public int? PreviousMonth { get; set; }
        [IdbProperty("l")]
        public string Label { get; set; }
        [IdbProperty("dvr")]
        public int DataVolumeRemaining { get; set; }
        [IdbProperty("im")]
        public string Imei { get; set; }
        [IdbProperty("ie")]
        public bool IsEnabled { get; set; }
        [IdbProperty("ss")]
        public SimStatus SimStatus { get; set; }
        [IdbProperty("tc")]
        public long? TotalConsumption { get; set; }
        [IdbProperty("ud")]
        public DateTime? LastUpdateDate { get; set; }
        [IdbProperty("ad")]
        public DateTime? ActivationDate { get; set; }
        [IdbProperty("cpm")]
        public Dictionary<string, long?> ConsumptionPerMonth { get; set; }
        /// <summary>
        /// Tells which provider entry this card belongs to.
        /// </summary>
        [IdbProperty("mp")]
        public Mvno Mvno { get; set; }
    }
}
