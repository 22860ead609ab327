/*
 * Serves one process-wide timer: each DirectXTimer command is answered from a Stopwatch started at
 * class initialization, and the shared static state changes only under the lock on that stopwatch.
 * Stopping freezes the time that Reset, GetApplicationTime and GetElapsedTime see, while
 * GetAbsoluteTime keeps running.
 */
using System.Diagnostics;

/// <summary>
/// The game timer: every command of DirectXTimer, counted in seconds from the process's own clock.
/// </summary>
public static class DXUtil
{
    private static readonly Stopwatch clock = Stopwatch.StartNew();
    private static double baseTime = 0;
    private static double stopTime = -1;
    private static double lastElapsedTime = 0;

    public static float Timer(DirectXTimer command)
    {
        lock (clock)
        {
            double now = clock.Elapsed.TotalSeconds;
            // While stopped the timer stands at the moment it was stopped.
            double time = stopTime >= 0 ? stopTime : now;
            switch (command)
            {
                case DirectXTimer.Reset:
                    baseTime = time;
                    lastElapsedTime = time;
                    return 0;
                case DirectXTimer.Start:
                    // Start pushes baseTime on by the paused span: stopped at 10 s and started at
                    // 13 s, baseTime grows by 3, so application time resumes where it froze.
                    if (stopTime >= 0) baseTime += now - stopTime;
                    stopTime = -1;
                    lastElapsedTime = now;
                    return 0;
                case DirectXTimer.Stop:
                    if (stopTime < 0) stopTime = now;
                    return 0;
                case DirectXTimer.Advance:
                    // Steps the frozen time on by a tenth of a second; while the timer runs,
                    // Advance changes nothing.
                    if (stopTime >= 0) stopTime += 0.1;
                    return 0;
                case DirectXTimer.GetAbsoluteTime:
                    return (float)now;
                case DirectXTimer.GetApplicationTime:
                    return (float)(time - baseTime);
                case DirectXTimer.GetElapsedTime:
                    double elapsed = time - lastElapsedTime;
                    lastElapsedTime = time;
                    return (float)elapsed;
            }
            return 0;
        }
    }
}
