/*
 * Talks to the Once MVNO REST API through one authenticated RestClient built from configuration;
 * each public method maps a SIM operation onto a relative GET or PUT via the private makers. GET
 * bodies are deserialized with Newtonsoft.Json into BaseRequestResult subclasses and stamped with
 * the response's status code and success flag; PUTs send a SetSimConfigurationForm as JSON and
 * report only success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrirerenStd.Configuration;
using DrariRen.Authenticator;
using DrariRen.Configuration;
using DrariRen.Enum;
using DrariRen.Form;
using DrariRen.Model;
using Newtonsoft.Json;
using RestSharp;
using RestSharp.Authenticators;

namespace DrariRen.Providers;

public class OnceProvider : IMvnoProvider
{
    /// <summary>
    /// Publicly settable; if set to null, the makers get no response and the public methods return
    /// null, false or an unsuccessful result.
    /// </summary>
    public RestClient Client { get; set; }
    
    public OnceProvider()
    {
        MvnoConfiguration configuration = ConfigurationProvider.Instance.GetConfiguration<MvnoConfiguration>();
        OnceAuthenticator authenticator = new OnceAuthenticator(configuration.MvnoUserName, configuration.MvnoPassword);
        Client = new RestClient(configuration.MvnoBaseUrl);
        Client.Authenticator = authenticator;
    }
    
    //Get all sim cards
    public List<SimCard>? GetAllSimCards(int page = 1, int pageSize = 100)
    { 
        var result = MakeGetRequestList($"?page={page}&pageSize={pageSize}");
        // Maps only when isSuccess is true, not null or false, and a list came back; an empty list
        // still gives an empty result, any failure gives null.
        if(result is {isSuccess: true, result: not null})
        {
            List<SimCard> simCards = new List<SimCard>();
            foreach (GetSimInformationRequestResult? sim in result.result)
            {
                SimCard simCard = new SimCard
                {
                    Iccid = sim.Iccid,
                    Imei = sim.Imei,
                    Label = sim.Label,
                    ActivationDate = sim.ActivationDate,
                    Mvno = Mvno.Once
                };
                simCards.Add(simCard);
            }

            return simCards;
        }

        return null;
    }

    public List<GetSimInformationRequestResult>? GetAllSimRawInformation(int page = 1, int pageSize = 100)
    {
        // Unlike GetAllSimCards the success flag is ignored; this is null only with no response,
        // no headers, or a body that deserializes to null.
        return MakeGetRequestList($"?page={page}&pageSize={pageSize}").result;
    }

    public TotalDataUsageResult? GetTotalDataUsage(string iccid)
    {
        var result = MakeGetRequest<TotalDataUsageResult>($"{iccid}/quota/data");
        // "!= true" treats a failed status and a missing response (null) alike.
        if(result.isSuccess != true) return null;
        return result.result;
    }

    public bool SetSimLabel(string iccid, string label)
    {
        var payload = new SetSimConfigurationForm
        {
            Label = label,
            Iccid = iccid
        };
        var result = MakePutRequest(iccid, payload);
        // The response body is ignored; a null response gives false.
        return result?.IsSuccessStatusCode == true;
    }
    
    public GetSimInformationRequestResult? GetSimInformation(string iccid)
    {
        var result = MakeGetRequest<GetSimInformationRequestResult>(iccid);
        if(result.isSuccess != true) return null;
        return result.result;
    }

    public ConnectionStateRequestResult? GetConnectionState(string iccid)
    {
        var result = MakeGetRequest<ConnectionStateRequestResult>($"{iccid}/status/");
        if(result.isSuccess != true) return null;
        return result.result;
    }

    public SimUsageByDateRequestResult? GetSimUsageByDate(string iccid, DateTime startDateTime, DateTime endDateTime)
    {
        // Full DateTime values are compared, so equal values pass but an earlier end time on the
        // same day throws, though both format to the same date.
        if (endDateTime < startDateTime)
            throw new ArgumentException("endDateTime < start dateTime");

        string start = startDateTime.ToString("yyyy-MM-dd");
        string end = endDateTime.ToString("yyyy-MM-dd");
        
        var result = MakeGetRequest<SimUsageByDateRequestResult>($"/{iccid}/usage?start_dt={start}&end_dt={end}");
        // On failure an unsuccessful result is returned instead of null; a successful call with no
        // content still yields null, since the generic maker casts a plain base result.
        if (result.isSuccess != true) return new SimUsageByDateRequestResult{IsSuccessful = false};

        return result.result;
    }

    public bool LockImeiSim(string iccid)
    {
        // Only the lock flag is set; Label keeps its default.
        var payload = new SetSimConfigurationForm
        {
            Iccid = iccid,
            IsImeiLock = true
        };
        var result = MakePutRequest(iccid, payload);
        return result?.IsSuccessStatusCode == true;
    }

    public bool UnlockImeiSim(string iccid)
    {
        var payload = new SetSimConfigurationForm
        {
            Iccid = iccid,
            IsImeiLock = false
        };
        var result = MakePutRequest(iccid, payload);
        return result?.IsSuccessStatusCode == true;
    }
    
    #region Makers
    /// <summary>
    /// When there is no content a plain BaseRequestResult is built, so the final cast gives null
    /// for any subclass T; malformed JSON throws from DeserializeObject.
    /// </summary>
    private (bool? isSuccess, T? result) MakeGetRequest<T>(string endPointUrl) where T : BaseRequestResult
    {
        RestResponse? response = MakeGetRequest(endPointUrl);
        bool? isSuccess = response?.IsSuccessStatusCode;
        var result = response?.Content != null ? JsonConvert.DeserializeObject<T>(response.Content) : new BaseRequestResult();

        if (result == null || response == null) 
            return (isSuccess, result as T);
            
        // Written after deserialization, so they always match the HTTP response, error bodies
        // included.
        result.StatusCode = response.StatusCode; 
        result.IsSuccessful = response.IsSuccessStatusCode;
        return (isSuccess, result as T);
    }

    /// <summary>
    /// Nothing is read unless the response and its header collection exist; otherwise both tuple
    /// items stay null.
    /// </summary>
    private (bool? isSuccess, List<GetSimInformationRequestResult>? result) MakeGetRequestList(string endPointUrl)
    {
        RestResponse? response = MakeGetRequest(endPointUrl);
        List<GetSimInformationRequestResult>? result = null;
        bool? isSuccess = null;
        object? strTotalCount = null;
        if (response?.Headers is { } header)
        {
            strTotalCount = header.FirstOrDefault(x => x.Name == "x-total-count")?.Value;
            isSuccess = response.IsSuccessStatusCode;
            result = response.Content != null
                ? JsonConvert.DeserializeObject<List<GetSimInformationRequestResult>>(response.Content)!
                : new List<GetSimInformationRequestResult>();
        }

        // Rows are stamped only when the header value is a string; without it they keep default
        // StatusCode and IsSuccessful.
        if (result == null || response == null || strTotalCount is not string strCount)
            return (isSuccess, result);

        foreach (var row in result)
        {
            row.StatusCode = response.StatusCode;
            row.IsSuccessful = response.IsSuccessStatusCode;
            // Example: a header of "250" gives every row TotalSimCount 250; a non-numeric value
            // makes int.Parse throw.
            row.TotalSimCount = int.Parse(strCount);
        }
        
        return (isSuccess, result);
    }

    private RestResponse? MakeGetRequest(string endPointUrl)
    {
        var request = new RestRequest(endPointUrl);

        // Relative to the client's base URL; a null Client yields a null response, not an
        // exception.
        return Client?.ExecuteGet(request);
    }
    private (bool? isSuccess, T?) MakePutRequest<T>(string endPointUrl, object? payload = null) where T : BaseRequestResult
    {
        RestResponse? response = MakePutRequest(endPointUrl, payload);
        bool? isSuccess = response?.IsSuccessStatusCode;
        var result = response?.Content != null ? JsonConvert.DeserializeObject<T>(response.Content) : new BaseRequestResult();

        if (result == null || response == null) 
            return (isSuccess, result as T);
            
        result.StatusCode = response.StatusCode; 
        result.IsSuccessful = response.IsSuccessStatusCode;
        return (isSuccess, result as T);
    }

    private (bool? isSuccess, T?) MakePutRequestList<T>(string endPointUrl, object? payload = null) where T : List<BaseRequestResult>
    {
        RestResponse? response = MakePutRequest(endPointUrl, payload);
        bool? isSuccess = response?.IsSuccessStatusCode;
        var result = response?.Content != null ? JsonConvert.DeserializeObject<T>(response.Content) : new List<BaseRequestResult>();

        if (result == null || response == null) 
            return (isSuccess, result as T);

        foreach (var row in result)
        {
            row.StatusCode = response.StatusCode; 
            row.IsSuccessful = response.IsSuccessStatusCode;
        }
        return (isSuccess, result as T);
    }
    
    private RestResponse? MakePutRequest(string endPointUrl, object? payload = null)
    {
        // The payload is serialized with Newtonsoft.Json as the raw JSON body, so a null payload
        // sends the text null.
        RestRequest? request = new RestRequest(endPointUrl)
            .AddHeader("accept", "application/json")
            .AddHeader("content-type", "application/json")
            .AddParameter("application/json", JsonConvert.SerializeObject(payload), ParameterType.RequestBody);
        
        return Client?.ExecutePut(request);
    }
    #endregion
}
