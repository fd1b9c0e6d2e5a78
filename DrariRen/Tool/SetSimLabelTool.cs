/*
 * Tool that checks its parameter object, then passes the ICCID, new label and a fresh OnceProvider
 * to SimController.UpdateSimLabel, reporting progress at 0, 20 and 100 percent. Everything runs
 * synchronously before an already completed task is returned.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using PrirerenStd.SystemExt.Utils;
using DrariRen.Controller;
using DrariRen.DataAccess;
using DrariRen.Model;
using DrariRen.Providers;
using DrariRen.Tool.Parameter;

namespace DrariRen.Tool;

public class SetSimLabelTool : IExecutableTool
{
    public string Name => "Set Sim Label";
    public string Description => "Change the Label of a specific Sim.";
    public string Version => "1.0.0.0";
    
    public Task Execute(IProgress<ExecutionProgress>? progress = null, CancellationToken cancellationToken = default, object? parameters = null)
    {
        progress?.Report(new ExecutionProgress
        {
            Message = "Starting...",
            Percent = 0
        });
        
        // Any other type, or null, stops here with a failure report.
        if (parameters is not SetSimLabelParameter param)
        {
            progress?.Report(new ExecutionProgress
            {
                Message = "No parameter",
                Success = false
            });
            return Task.CompletedTask;
        }

        // Both values are required; an empty string is refused like null.
        if (string.IsNullOrEmpty(param.Iccid) || string.IsNullOrEmpty(param.Label))
        {
            progress?.Report(new ExecutionProgress
            {
                Message = "Parameters 'Iccid' and 'Label' can't be null",
                Success = false
            });
            return Task.CompletedTask;
        }
        
        progress?.Report(new ExecutionProgress {Percent = 20});

        // A new provider per run, so configuration is read and a client built every time.
        OnceProvider onceProvider = new OnceProvider();

        bool isSuccess = SimController.UpdateSimLabel(param.Iccid, param.Label, onceProvider);
        // The outcome comes only from UpdateSimLabel's return value; a failure report carries no
        // percent.
        progress?.Report(isSuccess
            ? new ExecutionProgress(){Message = $"Label changed (Sim card '{param.Iccid}')", Percent = 100, Success = isSuccess}
            : new ExecutionProgress(){Message = $"Impossible to change the Label of sim card with iccid {param.Iccid}", Success = isSuccess});
        
        return Task.CompletedTask;
    }
}
