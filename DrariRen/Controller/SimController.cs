/*
 * Static operations that keep locally stored SimCard rows in step with a provider. Each method
 * opens its own database context, looks up the card by ICCID and changes only the fields it names
 * in the update call. Provider failures surface as null results, which become null consumption
 * values. They leave the total untouched. A false result stops a label change before the database
 * is written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrirerenStdDatabase.Context;
using DrariRen.Model;
using DrariRen.Providers;

namespace DrariRen.Controller
{
    public static class SimController
    {
        public static List<SimCard> InsertSimCard(IMvnoProvider mvnoProvider)
        {
            // Only the first page of at most 100 cards is requested.
            List<SimCard> simCardList = mvnoProvider.GetAllSimCards(1, 100);
            if(simCardList == null)
                return null;

            using var dbContext = IdbContextFactory.Implementation.MakeContext();
            foreach(SimCard simCard in simCardList)
            {
                // A card is inserted only when no stored card has its ICCID. The returned list
                // still includes cards that were already stored.
                if(dbContext.QueryCollection<SimCard>().FirstOrDefault(v => v.Iccid == simCard.Iccid) == null)
                    dbContext.Insert(simCard);
            }

            return simCardList;
        }
        
        public static void UpdateMonthlyConsumption(string iccid, IMvnoProvider mvnoProvider)
        {
            if(iccid == null)
                return;

            using var dbContext = IdbContextFactory.Implementation.MakeContext();
            SimCard simCard = dbContext.QueryCollection<SimCard>().FirstOrDefault(v => v.Iccid == iccid);
            if(simCard == null)
                return;

            // The first instant of the current UTC month. It is the start of the current range and
            // the source of its "yyyy-MM" key.
            DateTime firstDateOfMonthUtc = new DateTime(DateTime.UtcNow.Year, DateTime.UtcNow.Month, 1);
            simCard.ConsumptionPerMonth ??= new Dictionary<string, long?>();
            // When the stored PreviousMonth number differs from the current month, last month is
            // refetched as well. For example, a run in March covers from the first of February
            // through one second before the first of March, and stores that total under February's
            // key.
            if(simCard.PreviousMonth != DateTime.UtcNow.Month)
            {
                DateTime firstDateOfLastMonthUtc = firstDateOfMonthUtc.AddMonths(-1);
                DateTime lastDateOfLastMonthUtc = firstDateOfMonthUtc.AddSeconds(-1);
                
                string lastMonthKey = firstDateOfLastMonthUtc.ToString("yyyy-MM");
                simCard.ConsumptionPerMonth[lastMonthKey] = mvnoProvider.GetSimUsageByDate(simCard.Iccid, firstDateOfLastMonthUtc, lastDateOfLastMonthUtc)?.GetTotalConsumption();
            }
            
            // The current month runs from its first day up to now. A null provider result is
            // stored as null under this month's key.
            long? currentMonthUsage = mvnoProvider.GetSimUsageByDate(simCard.Iccid, firstDateOfMonthUtc, DateTime.UtcNow)?.GetTotalConsumption();
            string currentMonthKey = firstDateOfMonthUtc.ToString("yyyy-MM");
            simCard.ConsumptionPerMonth[currentMonthKey] = currentMonthUsage;
            
            // Only the dictionary column is written, so the other fields of the row are left as
            // they were.
            dbContext.Update(simCard, nameof(SimCard.ConsumptionPerMonth), simCard.ConsumptionPerMonth);
        }

        public static void UpdateTotalConsumption(string iccid, IMvnoProvider mvnoProvider)
        {
            if(iccid == null)
                return;

            using var dbContext = IdbContextFactory.Implementation.MakeContext();
            SimCard simCard = dbContext.QueryCollection<SimCard>().FirstOrDefault(v => v.Iccid == iccid);
            if(simCard == null)
                return;

            // Keeps the stored value if the provider call fails; LastUpdateDate is still advanced.
            simCard.TotalConsumption = mvnoProvider.GetTotalDataUsage(iccid)?.UsedVolume ?? simCard.TotalConsumption;
            simCard.LastUpdateDate = DateTime.UtcNow;
            // Both fields are written together, so the update time moves forward even when the
            // total came from the stored value.
            dbContext.Update(simCard, new Dictionary<string, object>()
            {
                { nameof(SimCard.TotalConsumption), simCard.TotalConsumption },
                { nameof(SimCard.LastUpdateDate), simCard.LastUpdateDate }
            });
        }
        
        /// <summary>
        /// The provider is changed first, and the local label only after it succeeds. False is
        /// returned when the card is not stored locally or the provider refuses.
        /// </summary>
        public static bool UpdateSimLabel(string iccid, string label, IMvnoProvider mvnoProvider)
        {
            using var dbContext = IdbContextFactory.Implementation.MakeContext();
            SimCard simCard = dbContext.QueryCollection<SimCard>().FirstOrDefault(v => v.Iccid == iccid);
            if(simCard == null)
                return false;

            if(mvnoProvider.SetSimLabel(iccid, label) == false)
                return false;
            
            simCard.Label = label;
            dbContext.Update(simCard, nameof(SimCard.Label), simCard.Label);
            return true;
        }
    }
}
