/*
 * Deletes the directory named by the first argument, and the directory holding this executable,
 * once every TorreTra process found at startup has exited. The argument is cleaned, lowercased and
 * stripped of a trailing backslash, then handed with the app folder to a hidden cmd.exe. Any
 * exception is swallowed silently.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace TorreTra.CacheRemoval
{
    class Program
    {
        static void Main(string[] args)
        {
            try
            {
                if (args == null || args.Length == 0) return;
                string path = ClearInvalidChars(args[0]).ToLowerInvariant();
                // Turns "c:\cache\" into "c:\cache", so the path does not end in a backslash just
                // before the closing quote added below.
                if (path.EndsWith("\\")) path = path.Substring(0, path.Length - 1);
                Process[] processes = Process.GetProcessesByName("TorreTra");
                if (processes.Any())
                {
                    // Waits for every TorreTra instance to exit before anything is deleted.
                    Parallel.ForEach(processes, p =>
                    {
                        p.WaitForExit();
                    });
                    foreach (Process p in processes) p.Dispose();
                }
                using (Process currProcess = Process.GetCurrentProcess())
                {
                    string appPath = Path.GetDirectoryName(currProcess.MainModule.FileName);
                    // The current process is force-ended first so its executable no longer holds
                    // the app folder open, and each && runs the next step only if the previous one
                    // succeeded.
                    Process.Start(new ProcessStartInfo()
                    {
                        FileName = "cmd.exe",
                        Arguments = string.Format("/c taskkill /F /FI \"PID eq {0}\" && RMDIR \"{1}\" /S /Q && RMDIR \"{2}\" /S /Q",
                        currProcess.Id, path, appPath),
                        UseShellExecute = false,
                        CreateNoWindow = true,
                    });
                }
            }
            catch { }
        }

        public static string ClearInvalidChars(string str)
        {
            if (string.IsNullOrEmpty(str))
                return str;

            char[] invalids = Path.GetInvalidPathChars();
            // Keeps the remaining characters in order; null or empty input returns unchanged
            // before reaching this.
            return new string(str.Where(c => !invalids.Contains(c)).ToArray());
        }
    }
}
