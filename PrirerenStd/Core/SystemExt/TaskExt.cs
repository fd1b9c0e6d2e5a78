/*
 * Small helpers: a polling wait on a condition and a JSON shortcut for any object.
 */
namespace PrirerenStd.SystemExt
{
    using System;
    using System.Diagnostics;
    using System.Threading.Tasks;

    using Newtonsoft.Json;

    public static class TaskExt
    {
        /// <summary>
        /// Polls the condition until it holds or the timeout passes, and returns its last result.
        /// </summary>
        public static async Task<bool> WaitUntil(Func<bool> condition, TimeSpan timeout, TimeSpan? pollInterval = null)
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            while (!condition())
            {
                // Checked only after a false condition, so the condition runs at least once; a
                // 1-second timeout with the 100 ms default polls about ten times.
                if (stopwatch.Elapsed >= timeout)
                {
                    return false;
                }

                await Task.Delay(pollInterval ?? TimeSpan.FromMilliseconds(100));
            }

            return true;
        }

        public static string ToJson(this object value, bool indented = false)
        {
            // Uses Newtonsoft's default settings.
            return JsonConvert.SerializeObject(value, indented ? Formatting.Indented : Formatting.None);
        }
    }
}
