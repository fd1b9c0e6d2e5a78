using System.Globalization;
using CarrierApi;
using DrariRen.Configuration;
using DrariRen.DataAccess;
using DrariRen.Database;
using DrariRen.Enum;
using DrariRen.Model;
using DrariRen.Providers;
using DrariRen.Tasks;
using DrariRen.Tool;
using DrariRen.Tool.Parameter;
using MongoServer;
using NormeVan.Idb;
using PrirerenStd.Configuration;
using PrirerenStd.SystemExt;
using PrirerenStd.SystemExt.Utils;
using PrirerenStd.SystemExt.Utils.Schedulers.Models;
using PrirerenStd.SystemExt.Utils.Schedulers.Models.Interfaces;
using PrirerenStd.SystemExt.Utils.Schedulers.Schedulings;
using PrirerenStdDatabase;
using PrirerenStdDatabase.Context;
using PrirerenStdDatabase.Interfaces;
using PrirerenStdDatabase.Schedulers;
using Xunit;

namespace BackEnd.Tests.DrariRen
{
    /// <summary>
    /// The SIM tools and the consumption task against the carrier API stand-in, with the SIM entities mapped on the
    /// MongoDB stand-in as the back end's start maps them.
    /// </summary>
    public class DrariRenTests : IDisposable
    {
        private static readonly MongoStandIn Server = MongoStandIn.Start(0);

        private const string Sim1 = "8988000000000000001", Sim2 = "8988000000000000002";

        private static readonly DateOnly ThisMonth = new(DateTime.UtcNow.Year, DateTime.UtcNow.Month, 1);

        private readonly CarrierApiStandIn _carrier = CarrierApiStandIn.Start(0, "user", "pw");
        private readonly IIdbContext _context;

        public DrariRenTests()
        {
            Environment.SetEnvironmentVariable(IdbFactory.LocalMongoHostVariable, Server.ConnectionString);
            var scope = IdbFactory.Instance.LocalMongoContext;
            scope.DatabaseName = "DrariRenTests";
            IdbContextFactory.Implementation = IdbMongoFactory.Implementation;
            MvnoDatabaseFactory.UseMapMvnoEntities(scope);
            this._context = IdbContextFactory.Implementation.MakeContext();
            this._context.DropDatabase(scope);
            ConfigurationProvider.Instance.SetConfiguration(new MvnoConfiguration { MvnoBaseUrl = this._carrier.SimsUrl, MvnoAuthenticationUrl = this._carrier.TokenUrl, MvnoUserName = "user", MvnoPassword = "pw" });
            foreach (string iccid in new[] { Sim1, Sim2 })
                this._carrier.AddSim(MakeSim(iccid, iccid[^1] - '0'));
        }

        public void Dispose() => this._carrier.Stop();

        private class Recorder : IProgress<ExecutionProgress>
        {
            public List<ExecutionProgress> Reports { get; } = new();

            public IEnumerable<string?> Messages => this.Reports.Select(r => r.Message);

            public void Report(ExecutionProgress value)
            {
                lock (this.Reports)
                    this.Reports.Add(value);
            }
        }

        /// <summary>
        /// On the first of last month and of this month, the SIM used n MB and n/4 MB.
        /// </summary>
        private static Sim MakeSim(string iccid, int n, string? imsi = null) => new()
        {
            Iccid = iccid, Imsi = imsi ?? "9014" + iccid[^6..], Label = "Device " + n,
            DailyUsage = { [ThisMonth.AddMonths(-1)] = (n, 0), [ThisMonth] = (n / 4.0, 0) },
        };

        private static async Task<Recorder> Run(IExecutableTool tool, object? parameter = null)
        {
            var progress = new Recorder();
            await tool.Execute(progress, CancellationToken.None, parameter);
            return progress;
        }

        private List<SimCard> Stored() => this._context.QueryCollection<SimCard>().ToList();

        [Fact]
        public async Task ImportStoresOnlyNewSimsEachWithItsMvno()
        {
            var progress = await Run(new GetAllSimsTool());
            Assert.Equal(new[] { "Starting...", "2 Sim cards found", "Iccids :", "- " + Sim1, "- " + Sim2, null }, progress.Messages);
            Assert.True(progress.Reports[^1].Success);

            this._carrier.AddSim(MakeSim("8988000000000000003", 3));
            Assert.Contains("3 Sim cards found", (await Run(new GetAllSimsTool())).Messages);
            var stored = this.Stored();
            Assert.Equal(new[] { Sim1, Sim2, "8988000000000000003" }, stored.Select(s => s.Iccid));
            Assert.All(stored, s => Assert.Equal(Mvno.Once, s.Mvno));
        }

        [Theory]
        [InlineData(typeof(GetSimInformationTool), "Iccid : " + Sim2, "Label : Device 2", "Imsi : 9014000002", "Imei is lock : False", "Status : Enabled", "Quota : 497, More than 20% available")]
        [InlineData(typeof(GetConnectionStateTool), "Connection state : 'ONLINE'", "Country : 'Germany' (de)", "Operator : 'Telekom'")]
        [InlineData(typeof(GetTotalDataUsageTool), "Volume : '497.5'", "Total Volume : '500' ")]
        public async Task OneSimIsDescribed(Type tool, params string[] lines)
        {
            var progress = await Run((IExecutableTool)Activator.CreateInstance(tool)!, new SimIccidParameter { Iccid = Sim2 });
            Assert.All(lines, line => Assert.Contains(line, progress.Messages));
            Assert.True(progress.Reports[^1].Success);
            Assert.Equal(100, progress.Reports[^1].Percent);
        }

        [Fact]
        public async Task UsageIsReportedPerDayInBytes()
        {
            DateTime start = ThisMonth.AddMonths(-1).ToDateTime(TimeOnly.MinValue);
            var progress = await Run(new GetSimUsageByDateTool(), new GetSimUsageByDateParameter { Iccid = Sim2, StartDate = start, EndDate = start.AddDays(3) });
            Assert.Contains($"- {start} : 2000000", progress.Messages);
            Assert.Contains("VolumeRx : 2000000", progress.Messages);
            Assert.True(progress.Reports[^1].Success);

            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                progress = await Run(new GetSimUsageByDateTool(), new GetSimUsageByDateParameter { Iccid = Sim2, StartDate = start.AddMonths(1), EndDate = start.AddMonths(1).AddDays(3) });
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }

            Assert.Contains("Volume : 500000", progress.Messages);
        }

        [Fact]
        public void TokenExpiryIsCountedFromItsOwnRequest()
        {
            var token = new AuthenticationRequestResult { LifeSpanInSeconds = 60 };
            DateTime expiry = token.ExpiryDateTime;
            Thread.Sleep(20);
            _ = new TotalDataUsageResult();
            Assert.Equal(expiry, token.ExpiryDateTime);
        }

        [Fact]
        public async Task LabelChangesAtTheCarrierAndInTheDatabaseOnlyForAStoredSim()
        {
            await Run(new GetAllSimsTool());
            var progress = await Run(new SetSimLabelTool(), new SetSimLabelParameter { Iccid = Sim1, Label = "Pump" });
            Assert.Equal(($"Label changed (Sim card '{Sim1}')", true), (progress.Reports[^1].Message, progress.Reports[^1].Success));
            Assert.Equal(("Pump", "Pump"), (this._carrier.GetSim(Sim1)!.Label, this.Stored().Single(s => s.Iccid == Sim1).Label));

            this._carrier.AddSim(MakeSim("8988000000000000009", 9));
            progress = await Run(new SetSimLabelTool(), new SetSimLabelParameter { Iccid = "8988000000000000009", Label = "Pump" });
            Assert.False(progress.Reports[^1].Success);
            Assert.Equal("Device 9", this._carrier.GetSim("8988000000000000009")!.Label);
        }

        [Fact]
        public async Task ImeiIsLockedThenUnlocked()
        {
            foreach (bool locked in new[] { true, false })
            {
                var progress = await Run(new LockOrUnlockImeiTool(), new LockOrUnlockImeiParameter { Iccid = Sim1, IsImeiLock = locked });
                Assert.Equal($"Sim with iccid '{Sim1}' {(locked ? "Lock" : "Unlock")}", progress.Reports[^1].Message);
                Assert.Equal(locked, this._carrier.GetSim(Sim1)!.ImeiLock);
            }
        }

        [Fact]
        public async Task IdentificationTableIsBuiltOverThreePagesThenLeftAsIs()
        {
            for (int i = 3; i <= 250; i++)
                this._carrier.AddSim(MakeSim($"8988{i:D15}", 0, $"9014{i:D11}"));
            var progress = await Run(new CreateOrRefreshSimCardIdentificationTableTool());
            Assert.Equal("250 information inserted - 0 already in DB", progress.Reports[^1].Message);
            Assert.Equal(new[] { 51, 98, 98 }, progress.Reports.Where(r => r.Message == null).Select(r => r.Percent));
            var rows = this._context.QueryCollection<SimCardIdentification>().ToList();
            Assert.Equal(250, rows.Select(r => r.Iccid).Distinct().Count());
            Assert.Equal("9014000002", rows.Single(r => r.Iccid == Sim2).Imsi);

            progress = await Run(new CreateOrRefreshSimCardIdentificationTableTool());
            Assert.Equal(("DB Table has the same size than simCard Count -> NO UPDATE", true), (progress.Reports[^1].Message, progress.Reports[^1].Success));
            Assert.Equal(250, this._context.QueryCollection<SimCardIdentification>().Count());
        }

        public static TheoryData<IExecutableTool, object> UnknownSim => new()
        {
            { new GetSimInformationTool(), new SimIccidParameter { Iccid = "000" } },
            { new GetConnectionStateTool(), new SimIccidParameter { Iccid = "000" } },
            { new GetTotalDataUsageTool(), new SimIccidParameter { Iccid = "000" } },
            { new GetSimUsageByDateTool(), new GetSimUsageByDateParameter { Iccid = "000", StartDate = DateTime.Today, EndDate = DateTime.Today } },
            { new SetSimLabelTool(), new SetSimLabelParameter { Iccid = "000", Label = "x" } },
            { new LockOrUnlockImeiTool(), new LockOrUnlockImeiParameter { Iccid = "000", IsImeiLock = true } },
        };

        [Theory]
        [MemberData(nameof(UnknownSim))]
        public async Task MissingParameterAndUnknownIccidAreReportedAsFailures(IExecutableTool tool, object parameter)
        {
            var progress = await Run(tool);
            Assert.Equal(("No parameter", false), (progress.Reports[^1].Message, progress.Reports[^1].Success));

            progress = await Run(tool, parameter);
            Assert.Contains("iccid 000", progress.Reports[^1].Message);
            Assert.False(progress.Reports[^1].Success);
        }

        [Fact]
        public async Task SchedulerRunsTheConsumptionTaskOverEverySim()
        {
            this._context.Insert(new SimCard { Iccid = "8988000000000000000", Mvno = Mvno.Mock });
            await Run(new GetAllSimsTool());
            var scheduler = new Scheduler();
            var progress = new Recorder();
            scheduler.Add(new UpdateConsumptionTask(TimeSpan.FromSeconds(2), new SimProvider()), progress);
            Assert.True(await TaskExt.WaitUntil(() => progress.Messages.Contains("3 Updated "), TimeSpan.FromSeconds(20)));
            await scheduler.Stop();

            string last = ThisMonth.AddMonths(-1).ToString("yyyy-MM"), current = ThisMonth.ToString("yyyy-MM");
            Assert.Equal(2, this.Stored().Count(s => s.TotalConsumption != null));
            foreach (var sim in this.Stored().Where(s => s.Mvno == Mvno.Once))
            {
                int n = sim.Iccid[^1] - '0';
                Assert.Equal(new Dictionary<string, long?> { [last] = n * 1_000_000, [current] = n * 250_000 }, sim.ConsumptionPerMonth);
                Assert.Equal(n * 1_250_000, sim.TotalConsumption);
                Assert.True(sim.LastUpdateDate > DateTime.UtcNow.AddMinutes(-1));
            }
        }

        /// <summary>
        /// The stored SIMs, then only the first of them from the third load on.
        /// </summary>
        private class ShrinkingSimProvider : ISimProvider
        {
            private readonly SimProvider _stored = new();

            public int Loads;

            public Dictionary<Mvno, IMvnoProvider> Providers { get => this._stored.Providers; set => this._stored.Providers = value; }

            public List<SimCard> GetSimList()
            {
                var sims = this._stored.GetSimList();
                return Interlocked.Increment(ref this.Loads) <= 2 ? sims : sims.Take(1).ToList();
            }
        }

        [Fact]
        public async Task ConsumptionRunGoesThroughItsListWhileReloadsShrinkItAndReloadsEndWithTheRun()
        {
            await Run(new GetAllSimsTool());
            var provider = new ShrinkingSimProvider();
            var progress = new Recorder();

            await new UpdateConsumptionTask(TimeSpan.FromSeconds(2), provider, TimeSpan.FromMilliseconds(100)).Execute(progress);

            Assert.Contains("2 Updated ", progress.Messages);
            Assert.All(this.Stored(), sim => Assert.NotNull(sim.TotalConsumption));
            await Task.Delay(200);
            int loads = provider.Loads;
            await Task.Delay(500);
            Assert.Equal(loads, provider.Loads);
        }

        private class CountingTask : AsyncScheduledTask
        {
            public int Runs;

            public override ITaskInfo TaskInfo { get; set; } = new TaskInfo { Name = "Counting" };

            public override string Description => "Fails on its first run";

            protected override void ExecuteInternal(IProgress<ExecutionProgress>? progress = null)
            {
                if (Interlocked.Increment(ref this.Runs) == 1)
                    throw new InvalidOperationException("first");
            }
        }

        [Fact]
        public async Task SchedulerRunsAfterTheOffsetEveryIntervalDespiteAFailureUntilStopped()
        {
            var task = new CountingTask { Schedulings = { new IntervalOffsetScheduling { Offset = TimeSpan.FromMilliseconds(300), Interval = TimeSpan.FromMilliseconds(100) } } };
            var scheduler = new Scheduler();
            var progress = new Recorder();
            scheduler.Add(task, progress);
            await Task.Delay(150);
            Assert.Equal(0, task.Runs);
            Assert.True(await TaskExt.WaitUntil(() => task.Runs >= 3, TimeSpan.FromSeconds(5)));
            await scheduler.Stop();
            int runs = task.Runs;
            await Task.Delay(300);
            Assert.Equal(runs, task.Runs);
            Assert.Equal(("Counting failed: first", false), (progress.Reports[0].Message, progress.Reports[0].Success));
        }
    }
}
