// Stand-in of the SIM carrier's management REST API that DrariRen calls: the command line that
// starts it on 127.0.0.1 with a few made-up SIMs and runs until stopped (Ctrl+C or SIGTERM).
using System.Runtime.InteropServices;

namespace CarrierApi
{
    public static class Program
    {
        private static readonly string[] ConnectionStates = ["ONLINE", "ATTACHED", "OFFLINE"];

        /// <summary>Arguments: port, user, password, and how many SIMs to seed (default 2).</summary>
        public static void Main(string[] args)
        {
            if (args.Length < 3) {
                Console.Error.WriteLine("usage: CarrierApi <port> <user> <password> [simCount]");
                Environment.ExitCode = 2;
                return;
            }
            using var api = CarrierApiStandIn.Start(int.Parse(args[0]), args[1], args[2]);
            var count = args.Length > 3 ? int.Parse(args[3]) : 2;
            for (var i = 1; i <= count; i++)
                api.AddSim(MakeSim(i));
            Console.WriteLine($"Carrier API stand-in with {count} SIM(s): MvnoBaseUrl {api.SimsUrl} AuthenticationUrl {api.TokenUrl}");

            var stopped = new ManualResetEventSlim();
            using var sigint = PosixSignalRegistration.Create(PosixSignal.SIGINT, c => { c.Cancel = true; stopped.Set(); });
            using var sigterm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; stopped.Set(); });
            stopped.Wait();
        }

        /// <summary>A SIM with made-up numbers and some usage on each day of last and this month.</summary>
        private static Sim MakeSim(int index)
        {
            var random = new Random(index);
            var today = DateOnly.FromDateTime(DateTime.UtcNow);
            var sim = new Sim {
                Iccid = $"8988228066{index:D9}",
                Imsi = $"90140510{index:D7}",
                Msisdn = $"88228{index:D10}",
                Imei = $"35{index:D13}",
                Label = $"Device {index}",
                ActivationDate = DateTime.UtcNow.Date.AddDays(-90 - index),
                IpAddress = $"10.{index / 65536 % 256}.{index / 256 % 256}.{index % 256}",
                ConnectionStatus = ConnectionStates[index % ConnectionStates.Length]
            };
            for (var day = new DateOnly(today.Year, today.Month, 1).AddMonths(-1); day <= today; day = day.AddDays(1))
                sim.DailyUsage[day] = (Math.Round(random.NextDouble() * 2, 3), Math.Round(random.NextDouble() * 0.5, 3));
            return sim;
        }
    }
}
