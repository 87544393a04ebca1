/*
 * Starts a hidden helper shell that waits until this process id is gone and then removes the given
 * file. It uses PowerShell on Windows NT and /bin/sh elsewhere.
 */
using System;
using System.Diagnostics;

namespace SelviTec
{
    /// <summary>
    /// Deletes the replaced executable once this process has exited: Windows refuses to delete a running executable.
    /// </summary>
    public static class Deleter
    {
        public static void Delete(string path)
        {
            int id = Process.GetCurrentProcess().Id;
            path = path.Replace('\\', System.IO.Path.DirectorySeparatorChar);
            // Single quotes in the path are doubled for the PowerShell literal. The sh variant
            // passes the path as $0 and polls every 0.2 s with kill -0.
            ProcessStartInfo info = Environment.OSVersion.Platform == PlatformID.Win32NT
                ? new ProcessStartInfo("powershell.exe", "-NoProfile -NonInteractive -Command \"Wait-Process -Id " + id + " -ErrorAction SilentlyContinue; Remove-Item -LiteralPath '" + path.Replace("'", "''") + "'\"")
                : new ProcessStartInfo("/bin/sh", "-c \"while kill -0 " + id + " 2>/dev/null; do sleep 0.2; done; rm -f \\\"\\$0\\\"\" \"" + path + "\"");
            info.UseShellExecute = false;
            info.CreateNoWindow = true;
            Process.Start(info);
        }
    }
}
