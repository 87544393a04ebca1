/*
 * Polling helpers: For checks a condition every 10 ms until it holds or the timeout passes,
 * Ticking advances Ducker one Tick before each check, and Ticks runs a fixed count of ticks.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace Ducker.Tests
{
    /// <summary>
    /// Polling waits for the stand-ins' threads and for Ducker's worker loop, driven by the test.
    /// </summary>
    internal static class Wait
    {
        public static bool For(Func<bool> condition, int timeoutMs = 15000)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (!condition())
            {
                // Checked only after a false condition, so a condition that holds at the deadline
                // still returns true.
                if (sw.ElapsedMilliseconds > timeoutMs)
                {
                    return false;
                }
                Thread.Sleep(10);
            }
            return true;
        }

        public static bool Ticking(DuckerLibrary.Ducker ducker, Func<bool> condition, int timeoutMs = 15000)
        {
            return For(() =>
            {
                ducker.Tick();
                return condition();
            }, timeoutMs);
        }

        public static void Ticks(DuckerLibrary.Ducker ducker, int count)
        {
            for (int i = 0; i < count; i++)
            {
                ducker.Tick();
                Thread.Sleep(10);
            }
        }
    }
}
