/*
 * Entry point of the uninstaller. It runs the selected uninstall actions, collects their log text
 * in memory and appends that text to a file derived from the first argument. Actions are picked by
 * the keys in the map, and a failure in one is swallowed so the rest still run.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using CalsaTra.Uninstall.UninstallActions;

namespace CalsaTra.Uninstall
{
    class Program
    {
        static void Main(string[] args)
        {
            var logAccumulator = new StringBuilder();
            logAccumulator.AppendLine($" CalsaTra.Uninstall started at UTC time: {DateTime.UtcNow}, with args [{string.Join(",", args)}].");

            var uninstallActionsMap = new[]
            {
                ("TAP_ADAPTER", (IUninstallAction)new TapAdapterUninstaller(logAction: (m) => {logAccumulator.AppendLine(m);}, logErrorAction: (m, e) => {logAccumulator.AppendLine(m); logAccumulator.AppendLine(e.ToString());})),
                ("REMOVE_USER_FILES", new UserFilesSecureDelete()),
            };
            
            // With exactly one argument, treated as the log argument, every action runs. With
            // more, only actions whose key appears among the arguments run; with none, nothing
            // runs.
            bool runAll = args.Length == 1;

            foreach (var pair in uninstallActionsMap)
            {
                try
                {
                    if (runAll || args.Contains(pair.Item1))
                    {
                        pair.Item2.Run();
                    }
                }
                catch (Exception)
                {
                    // ignored in order to let other uninstall actions run.
                }
            }
            
            // The first argument is always read as the log argument, even when it is an action
            // key.
            if (args.Length != 0 && TryGetLogPath(args[0], out var logFile))
            {
                File.AppendAllText(logFile, logAccumulator.ToString());
            }
        }

        private static bool TryGetLogPath(string logArg, out string path)
        {
            // Takes the text after the first colon, or the whole string when there is no colon.
            // For example, "LOG:C:\Temp\setup.log" gives "C:\Temp\setup.log", and the log file
            // becomes "C:\Temp\NL.Uninstall.setup.log".
            var logPath = logArg.Substring(logArg.IndexOf(":") + 1);
            path = string.Empty;

            if (logPath.Length < 1)
            {
                return false;
            }
            
            try
            {   
                // GetDirectoryName returns null for a root path, which makes Combine throw and the
                // method return false.
                path = Path.Combine(Path.GetDirectoryName(logPath), "NL.Uninstall." + Path.GetFileName(logPath));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
