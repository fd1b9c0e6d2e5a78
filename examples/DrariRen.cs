/*
 * Runs one SIM card job, chosen by the first argument, against a local carrier API and a MongoDB
 * store. The database layer is pointed at MongoDB first, starting a local server only when the
 * host variable is unset. The carrier API is then started with a random password, registered as
 * the MVNO configuration and seeded with generated SIMs. Most jobs look up an IExecutableTool in
 * Jobs, with an optional parameter object that Fill builds by reflection from Name=value
 * arguments. "consumption" instead runs UpdateConsumptionTask under a Scheduler, and several jobs
 * end by printing the carrier's data beside what the store now holds.
 */
using System.Globalization;
using System.Reflection;
using CarrierApi;
using DrariRen.Configuration;
using DrariRen.DataAccess;
using DrariRen.Database;
using DrariRen.Model;
using DrariRen.Tasks;
using DrariRen.Tool;
using DrariRen.Tool.Parameter;
using MongoServer;
using NormeVan.Idb;
using PrirerenStd.Configuration;
using PrirerenStd.Form.Attributes;
using PrirerenStd.SystemExt;
using PrirerenStd.SystemExt.Utils;
using PrirerenStdDatabase;
using PrirerenStdDatabase.Context;
using PrirerenStdDatabase.Schedulers;

namespace Examples
{
    /// <summary>
    /// 007: one SIM card job against the carrier API stand-in (started here with sims=N SIMs, default 2) and the
    /// MongoDB that PRIREREN_MONGO_HOST names, else the MongoDB stand-in started here:
    /// <c>007 import|details|state|quota|usage|label|lock|table|consumption [Name=value ...]</c>. The Name=value
    /// pairs fill the tool's parameter (dates as their IfdDate format gives); without any the tool gets none.
    /// </summary>
    public static class DrariRenExample
    {
        /// <summary>
        /// Maps each job name to one shared tool instance and the parameter type Fill builds for
        /// it. A null type means the tool always runs without a parameter, even when Name=value
        /// pairs are given. "consumption" is not in the table because Run handles it on the
        /// scheduler path.
        /// </summary>
        private static readonly Dictionary<string, (IExecutableTool Tool, Type? Parameter)> Jobs = new()
        {
            ["import"] = (new GetAllSimsTool(), null),
            ["details"] = (new GetSimInformationTool(), typeof(SimIccidParameter)),
            ["state"] = (new GetConnectionStateTool(), typeof(SimIccidParameter)),
            ["quota"] = (new GetTotalDataUsageTool(), typeof(SimIccidParameter)),
            ["usage"] = (new GetSimUsageByDateTool(), typeof(GetSimUsageByDateParameter)),
            ["label"] = (new SetSimLabelTool(), typeof(SetSimLabelParameter)),
            ["lock"] = (new LockOrUnlockImeiTool(), typeof(LockOrUnlockImeiParameter)),
            ["table"] = (new CreateOrRefreshSimCardIdentificationTableTool(), null),
        };

        /// <summary>
        /// Prints every report and keeps the latest one, so Execute can read Success and
        /// Consumption can poll the message after the work has reported.
        /// </summary>
        private class ConsoleProgress : IProgress<ExecutionProgress>
        {
            public ExecutionProgress? Last { get; private set; }

            public void Report(ExecutionProgress value)
            {
                this.Last = value;
                // The ,3 right-aligns the percent in three columns, so 5 prints as "  5%".
                Console.WriteLine($"  {value.Percent,3}% {value.Message}");
            }
        }

        public static async Task Run(string[] args)
        {
            // With no argument the job is the empty string, which fails the check below and prints
            // the usage.
            string job = args.FirstOrDefault() ?? "";
            if (job != "consumption" && !Jobs.ContainsKey(job))
            {
                Console.WriteLine($"Usage: 007 <{string.Join('|', Jobs.Keys)}|consumption> [sims=N] [Name=value ...]");
                return;
            }

            // Each argument after the job splits at its first '=' only, so "Label=a=b" sets Label
            // to "a=b" and a bare name maps to an empty value. Keys compare case-insensitively,
            // and ToDictionary throws on a repeated name.
            var values = args.Skip(1).Select(a => a.Split('=', 2)).ToDictionary(p => p[0], p => p.Length > 1 ? p[1] : "", StringComparer.OrdinalIgnoreCase);
            // sims is removed here so it never reaches Fill; int.Parse throws on a value that is
            // not a number.
            int simCount = values.Remove("sims", out string? sims) ? int.Parse(sims) : 2;
            // A local MongoDB is started only when the host variable is unset. Otherwise server
            // stays null, and the using disposes the server when Run ends.
            using var server = Environment.GetEnvironmentVariable(IdbFactory.LocalMongoHostVariable) == null ? MongoStandIn.Start(0) : null;
            if (server != null)
                Environment.SetEnvironmentVariable(IdbFactory.LocalMongoHostVariable, server.ConnectionString);
            // The Mongo implementation is set before entities are mapped and before Stored opens
            // any context.
            IdbContextFactory.Implementation = IdbMongoFactory.Implementation;
            MvnoDatabaseFactory.UseMapMvnoEntities(IdbFactory.Instance.LocalMongoContext);

            // A new random password is used on each run. The carrier is started with it and the
            // configuration carries the same value, so the tools' login matches.
            string password = Guid.NewGuid().ToString("N");
            using var carrier = CarrierApiStandIn.Start(0, "example", password);
            ConfigurationProvider.Instance.SetConfiguration(new MvnoConfiguration { MvnoBaseUrl = carrier.SimsUrl, MvnoAuthenticationUrl = carrier.TokenUrl, MvnoUserName = "example", MvnoPassword = password });
            // SIMs are numbered from 1, so MakeSim(1) below rebuilds the first one added.
            for (int i = 1; i <= simCount; i++)
                carrier.AddSim(MakeSim(i));
            Console.WriteLine($"Carrier stand-in at {carrier.SimsUrl} with {simCount} SIM(s), the first {MakeSim(1).Iccid}");

            if (job == "consumption")
            {
                // seconds=N sets the length of the consumption pass; the default is 4.
                await Consumption(carrier, values.TryGetValue("seconds", out string? seconds) ? int.Parse(seconds) : 4);
                return;
            }

            var (tool, parameterType) = Jobs[job];
            // The label job imports first, so the SIMs are in the store and their stored label can
            // be printed beside the carrier's.
            if (job == "label")
                await Jobs["import"].Tool.Execute(null, CancellationToken.None, null);
            // A parameter is built only when pairs were given and the job has a parameter type;
            // otherwise the tool gets null.
            object? parameter = values.Count > 0 && parameterType != null ? Fill(parameterType, values) : null;
            await Execute(tool, parameter);
            // The ICCID comes from whichever of the three parameter types was built, and is null
            // otherwise. The label and lock cases below print only when GetSim returns a SIM.
            string? iccid = (parameter as SimIccidParameter)?.Iccid ?? (parameter as SetSimLabelParameter)?.Iccid ?? (parameter as LockOrUnlockImeiParameter)?.Iccid;
            switch (job)
            {
                case "import":
                    Console.WriteLine($"Stored: {Stored().Count} SIM card(s), Mvno {string.Join(", ", Stored().Select(s => s.Mvno).Distinct())}");
                    // Adds one SIM numbered past the seeded ones (3 with the default of 2), so the
                    // second import shows whether the stored count grows.
                    carrier.AddSim(MakeSim(simCount + 1));
                    Console.WriteLine("A new SIM at the carrier, imported again:");
                    await Execute(tool, null);
                    Console.WriteLine($"Stored: {Stored().Count} SIM card(s)");
                    break;
                case "label" when carrier.GetSim(iccid ?? "") is { } sim:
                    Console.WriteLine($"Label at the carrier '{sim.Label}', stored '{Stored().FirstOrDefault(s => s.Iccid == iccid)?.Label}'");
                    break;
                case "lock" when carrier.GetSim(iccid ?? "") is { } sim:
                    Console.WriteLine($"IMEI locked at the carrier: {sim.ImeiLock}, label kept '{sim.Label}'");
                    break;
                case "table":
                    Console.WriteLine("Again, with the table complete:");
                    await Execute(tool, null);
                    break;
            }
        }

        /// <summary>
        /// Prints the tool and its parameter type, then runs it with a fresh ConsoleProgress.
        /// Success comes from the last report, so a tool that reports nothing prints it empty.
        /// </summary>
        private static async Task Execute(IExecutableTool tool, object? parameter)
        {
            Console.WriteLine($"{tool.Name} ({tool.Description}) with {parameter?.GetType().Name ?? "no parameter"}:");
            var progress = new ConsoleProgress();
            await tool.Execute(progress, CancellationToken.None, parameter);
            Console.WriteLine($"  Success: {progress.Last?.Success}");
        }

        /// <summary>
        /// The parameter with its properties set from the values, dates read in their IfdDate format.
        /// </summary>
        private static object Fill(Type type, Dictionary<string, string> values)
        {
            // The type needs a public parameterless constructor.
            object parameter = Activator.CreateInstance(type)!;
            foreach (var (name, text) in values)
            {
                // Names match case-insensitively, so iccid=... sets Iccid; a name with no matching
                // property throws instead of being skipped.
                var property = type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase)
                    ?? throw new ArgumentException($"{type.Name} has no {name}");
                // A property with IfdDate is parsed with exactly its attribute's format. Any other
                // property goes through Convert.ChangeType with the invariant culture, so decimals
                // use '.'.
                object value = property.GetCustomAttribute<IfdDateAttribute>() is { } date
                    ? DateTime.ParseExact(text, date.Format, CultureInfo.InvariantCulture)
                    : Convert.ChangeType(text, property.PropertyType, CultureInfo.InvariantCulture);
                property.SetValue(parameter, value);
            }

            return parameter;
        }

        private static List<SimCard> Stored()
        {
            // Each call opens and disposes its own context and reads the whole SimCard collection.
            using var context = IdbContextFactory.Implementation.MakeContext();
            return context.QueryCollection<SimCard>().ToList();
        }

        /// <summary>
        /// The back end's scheduler runs UpdateConsumptionTask, its pass spread over the seconds, on the imported SIMs.
        /// </summary>
        private static async Task Consumption(CarrierApiStandIn carrier, int seconds)
        {
            // Imports first, so the task has stored SIMs to update.
            await Execute(Jobs["import"].Tool, null);
            var scheduler = new Scheduler();
            var progress = new ConsoleProgress();
            scheduler.Add(new UpdateConsumptionTask(TimeSpan.FromSeconds(seconds), new SimProvider()), progress);
            // Waits for a message ending in "Updated ", for up to three passes plus ten seconds:
            // 22 s with the default of 4. Whether the wait timed out is not used; the scheduler is
            // stopped and the results are printed either way.
            await TaskExt.WaitUntil(() => progress.Last?.Message?.EndsWith("Updated ") == true, TimeSpan.FromSeconds(3 * seconds + 10));
            await scheduler.Stop();
            var month = DateOnly.FromDateTime(DateTime.UtcNow);
            foreach (var sim in Stored())
            {
                var days = carrier.GetSim(sim.Iccid)!.DailyUsage;
                // Sums both usage values of the carrier's days in month m, scales by 1e6 and
                // rounds to bytes, for comparison with the stored figures. SIM 1 on day 15 has 1 +
                // 15/10.0 = 2.5 and 0.25, which adds 2,750,000 bytes.
                long Carrier(DateOnly m) => (long)Math.Round(days.Where(d => d.Key.Year == m.Year && d.Key.Month == m.Month).Sum(d => d.Value.Rx + d.Value.Tx) * 1e6);
                Console.WriteLine($"{sim.Iccid}: {string.Join(", ", sim.ConsumptionPerMonth.Select(c => $"{c.Key} {c.Value} bytes"))}; total {sim.TotalConsumption} bytes; updated {sim.LastUpdateDate:u}");
                Console.WriteLine($"  at the carrier: last month {Carrier(month.AddMonths(-1))}, this month {Carrier(month)} bytes");
            }
        }

        private static Sim MakeSim(int index)
        {
            // Each identifier gets the index zero-padded to a fixed width, so every index gives
            // distinct values of constant length.
            var sim = new Sim { Iccid = $"8988228066{index:D9}", Imsi = $"90140510{index:D7}", Msisdn = $"88228{index:D10}", Imei = $"35{index:D13}", Label = $"Device {index}" };
            var today = DateOnly.FromDateTime(DateTime.UtcNow);
            // Covers every day from the first of last month through today (on 10 March: 1 February
            // to 10 March), so both months printed by Consumption have usage.
            for (var day = new DateOnly(today.Year, today.Month, 1).AddMonths(-1); day <= today; day = day.AddDays(1))
                sim.DailyUsage[day] = (index + day.Day / 10.0, 0.25);
            return sim;
        }
    }
}
