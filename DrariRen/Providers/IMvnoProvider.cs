/*
 * Operations a SIM provider must offer. SimController treats a null result from the listing and
 * usage calls as failure, and a false result from SetSimLabel as refusal.
 */
using System;
using System.Collections.Generic;
using DrariRen.Model;
using RestSharp;

namespace DrariRen.Providers
{
    public interface IMvnoProvider
    {
        RestClient Client { get; set; }

        List<SimCard> GetAllSimCards(int page, int pageSize);
        TotalDataUsageResult GetTotalDataUsage(string iccid);
        ConnectionStateRequestResult GetConnectionState(string iccid);
        SimUsageByDateRequestResult GetSimUsageByDate(string iccid, DateTime startDateTime, DateTime endDateTime);
        bool SetSimLabel(string iccid, string label);
        GetSimInformationRequestResult GetSimInformation(string iccid);
        bool LockImeiSim(string iccid);
        bool UnlockImeiSim(string iccid);
    }
}
