/*
 * Runs in three stages: it checks that the parameters object is a SimIccidParameter with a
 * non-empty Iccid, makes one GetSimInformation call on a fresh provider, then turns the result
 * into a fixed sequence of labelled messages. Each failure, whether a wrong parameter type, an
 * empty Iccid or a null result, ends the run with one unsuccessful message and no further output.
 */
using PrirerenStd.SystemExt.Utils;

using DrariRen.Providers;
using DrariRen.Tool.Parameter;

namespace DrariRen.Tool;

/// <summary>
/// Reports the carrier's details of one SIM given its Iccid; every field goes out as its own
/// progress message.
/// </summary>
public class GetSimInformationTool : IExecutableTool
{
    public string Name => "Get Sim information";

    public string Description => "Get detail information (status, label, MSISDN, IMSI, ICCID, Lifetime, etc.) for a singe SIM based on the ICCID.";

    public string Version => "1.0.0.0";

    public Task Execute(IProgress<ExecutionProgress> progress = null, CancellationToken cancellationToken = default, object parameters = null)
    {
        progress?.Report(
            new ExecutionProgress
            {
                Message = "Starting...",
                Percent = 0
            }
        );

        // Any other parameter type, including null, fails the pattern match and stops here.
        if (parameters is not SimIccidParameter simParameter)
        {
            progress?.Report(
                new ExecutionProgress
                {
                    Message = "No parameter",
                    Success = false
                }
            );
            return Task.CompletedTask;
        }

        if (string.IsNullOrEmpty(simParameter.Iccid))
        {
            progress?.Report(
                new ExecutionProgress
                {
                    Message = "Parameter 'Iccid' can't be null",
                    Success = false
                }
            );
            return Task.CompletedTask;
        }

        // A bare percent update marking that validation passed, sent before the provider is
        // queried.
        progress?.Report(new ExecutionProgress { Percent = 20 });

        var provider = new OnceProvider();

        var simInformation = provider.GetSimInformation(simParameter.Iccid);

        // A null result from the provider is the only not-found signal checked here.
        if (simInformation == null)
        {
            progress?.Report(
                new ExecutionProgress
                {
                    Message = "Impossible to find sim card with iccid " + simParameter.Iccid,
                    Success = false
                }
            );
        }
        else
        {
            // Concatenating a null field yields empty text, so a missing label or Msisdn still
            // produces its line, such as 'Label : '.
            progress?.Report(new ExecutionProgress { Message = "Iccid : " + simInformation.Iccid });
            progress?.Report(new ExecutionProgress { Message = "Label : " + simInformation.Label });
            progress?.Report(new ExecutionProgress { Message = "Imsi : " + simInformation.Imsi });
            progress?.Report(new ExecutionProgress { Message = "Msisdn : " + simInformation.Msisdn });
            progress?.Report(new ExecutionProgress { Message = "Imei : " + simInformation.Imei });
            progress?.Report(new ExecutionProgress { Message = $"Imei is lock : {simInformation.ImeiLock}" });
            progress?.Report(new ExecutionProgress { Message = "Status : " + simInformation.Status });
            progress?.Report(new ExecutionProgress { Message = $"Activation date : {simInformation.ActivationDate}" });
            progress?.Report(new ExecutionProgress { Message = "Ip address : " + simInformation.IpAddress });
            // The quota status objects are optional; when one is absent only the quota value and a
            // trailing comma appear.
            progress?.Report(new ExecutionProgress { Message = $"Quota : {simInformation.CurrentQuota}, {simInformation.QuotaStatus?.Description}" });
            // Only this last message carries Percent 100 and Success, so it marks the end of a
            // successful run.
            progress?.Report(new ExecutionProgress
            {
                Message = $"Quota SMS : {simInformation.CurrentQuotaSms}, {simInformation.QuotaStatusSms?.Description}",
                Percent = 100,
                Success = true
            });
        }

        return Task.CompletedTask;
    }
}
