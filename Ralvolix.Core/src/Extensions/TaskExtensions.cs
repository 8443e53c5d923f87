/*
 * Awaits a task and records how long the await took, writing to the given logger or to the
 * console.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace Ralvolix.Core.Extensions
{
    public static class TaskExtensions
    {
        /// <summary>
        /// Timing starts after the task was created, so work it did before being awaited is not
        /// measured. Exceptions are logged and not rethrown. Without a logger, a failure leaves
        /// only the timing line.
        /// </summary>
        public static async Task BenchmarkTask(this Task task, ILogger logger = null, string name = "")
        {
            var stopwatch = new Stopwatch();
            stopwatch.Start();
            try
            {
                await task;
            }
            catch (Exception e)
            {
                logger?.LogError(e, "{Name} failed with exception", name);
            }

            stopwatch.Stop();
            if (logger !=  null)
            {
                logger?.LogInformation("{Name} took: {Elapsed}", name, stopwatch.Elapsed);
            }
            else
            {
                Console.WriteLine("{0} took: {1}", name, stopwatch.Elapsed);
            }
        }
    }
}
