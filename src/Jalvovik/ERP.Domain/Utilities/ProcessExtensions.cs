/*
 * Starts a program with redirected standard output and ends processes that match a process name.
 */
using System.Diagnostics;

namespace ERP.Domain.Utilities
{
    /// <summary>
    /// Takes the process by ref, so the callback may attach handlers or replace the object; Start
    /// launches whatever the variable holds afterwards.
    /// </summary>
    public delegate void BeforeProcessStart(ref Process process);

    public static class ProcessExtensions
    {
        public static void KillSiblings(this Process process)
        {
            foreach (var sibling in Process.GetProcessesByName(process.ProcessName))
            {
                // GetProcessesByName includes the caller itself, and the Id comparison skips it.
                if (sibling.Id != process.Id)
                {
                    sibling.Kill();
                }
            }
        }

        public static void KillByName(string processName)
        {
            foreach (var process in Process.GetProcessesByName(processName))
            {
                process.Kill();
            }
        }

        public static Process Start(string fileName, string arguments, BeforeProcessStart beforeStart)
        {
            var process = new Process { StartInfo = new ProcessStartInfo(fileName, arguments) { UseShellExecute = false, RedirectStandardOutput = true } };
            beforeStart(ref process);
            // Start must come before BeginOutputReadLine, which throws on a process that has not
            // started; handlers added in the callback are therefore in place for the first line.
            process.Start();
            process.BeginOutputReadLine();
            return process;
        }
    }
}
