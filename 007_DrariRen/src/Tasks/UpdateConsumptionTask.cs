using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using PrirerenStd.SystemExt.Utils;
using PrirerenStd.SystemExt.Utils.Schedulers.Models;
using PrirerenStd.SystemExt.Utils.Schedulers.Models.Interfaces;
using PrirerenStd.SystemExt.Utils.Schedulers.Schedulings;
using PrirerenStdDatabase.Schedulers;
using DrariRen.Controller;
using DrariRen.DataAccess;
using DrariRen.Model;
using DrariRen.Providers;

namespace DrariRen.Tasks;

/// <summary>
/// Scheduled task that updates monthly and total consumption for every SIM, spacing the calls so
/// one pass fills the configured total duration.
/// </summary>
public class UpdateConsumptionTask : AsyncScheduledTask
{
    private readonly TimeSpan _totalUpdateDuration;
    private readonly TimeSpan? _simListUpdateDelay;
    private readonly ISimProvider _simProvider;
    private int _simIndex;
    private List<SimCard>? SimCards { get; set; }
    public override ITaskInfo TaskInfo { get; set; } = new TaskInfo{Name = nameof(UpdateConsumptionTask)};

    public override string Description => "Calcul de la conso par mois et " +
                                          "rafraichissement de la liste des sims à mettre à jour.";

    public TimeSpan DelayBetweenUpdate;
    public UpdateConsumptionTask(TimeSpan totalUpdateDuration,
        ISimProvider simProvider, TimeSpan? simListUpdateDelay = null)
    {
        _totalUpdateDuration = totalUpdateDuration;
        _simListUpdateDelay = simListUpdateDelay;
        _simProvider = simProvider;
        // The list is loaded once here, and each run reloads it in the background.
        SimCards = _simProvider.GetSimList();
        Schedulings = new List<IScheduling>
        {
            new IntervalOffsetScheduling
            {
                Interval = totalUpdateDuration
            }
        };
    }

    /// <summary>
    /// Shares the time left over the SIMs left. Example: 60 min over 10 SIMs gives 6 min; after 4
    /// SIMs at that pace, (60 - 24) / 6 still gives 6 min.
    /// </summary>
    private void RefreshDelayBetweenUpdate()
    {
        if(SimCards != null)
            DelayBetweenUpdate = (_totalUpdateDuration - (DelayBetweenUpdate * _simIndex)) / (SimCards.Count - _simIndex);
    }
    protected override void ExecuteInternal(IProgress<ExecutionProgress>? progress = null)
    {
        // Not awaited: the list reload runs in parallel with the loop below and replaces SimCards
        // and the delay while it runs.
        Task.Run(RefreshSimListTask);                

        if (SimCards == null)
        {
            progress?.Report(new ExecutionProgress
            {
                Message = "No sim card found",
                Percent = 100
            });
            return;
        }
        
        // This pause gives the background reload time to set DelayBetweenUpdate before the first
        // wait.
        Thread.Sleep(1000);
        PercentHelper percent = new PercentHelper(0, 100, SimCards.Count);
        
        for (_simIndex = 0; _simIndex < SimCards.Count; _simIndex++)
        {
            SimCard sim = SimCards[_simIndex];
            // A SIM whose MVNO has no registered provider ends the whole run, so the SIMs after it
            // are not updated in this pass.
            if (!_simProvider.Providers.ContainsKey(sim.Mvno))
                return;

            IMvnoProvider provider = _simProvider.Providers[sim.Mvno];
                    
            SimController.UpdateMonthlyConsumption(sim.Iccid, provider);
            SimController.UpdateTotalConsumption(sim.Iccid, provider);

            progress?.Report(new ExecutionProgress
            {
                Message = $"Sim (iccid : {sim.Iccid}, label : {sim.Label} updated",
                Percent = percent.GetValue(_simIndex)
            });
            // With the default interval of zero, no pause happens here until the reload has
            // computed one.
            Thread.Sleep(DelayBetweenUpdate); //avoid polling request
        }

        progress?.Report($"{_simIndex} Updated ");
        // Reset so the next run starts at the first SIM and the delay formula again counts from
        // zero.
        _simIndex = 0;
    }

    private async Task RefreshSimListTask()
    {
        // Keeps reloading until the loop has gone through the whole list; with no reload interval
        // it reloads only once.
        while (_simIndex != SimCards?.Count)
        {
            SimCards = _simProvider.GetSimList();
            RefreshDelayBetweenUpdate();
            
            if(_simListUpdateDelay == null)
                break;

            await Task.Delay(_simListUpdateDelay.Value);
        }
    }

}
