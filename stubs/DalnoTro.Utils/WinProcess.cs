// Stand-in for the maker's DalnoTro.Utils library: only the members this repository calls.
using System.ComponentModel;
using System.Diagnostics;
using System.Threading.Tasks;

namespace DalnoTro.Utils
{
    public class WinProcess
    {
        /// <summary>
        /// Starts the program elevated ("runas") and returns its exit code; when it cannot start,
        /// the Win32 error code (1223 when the user declines elevation).
        /// </summary>
        public async Task<int> RunProcessAsAdmin(string fileName, string arguments)
        {
            try
            {
                using var process = Process.Start(new ProcessStartInfo(fileName, arguments)
                {
                    UseShellExecute = true,
                    Verb = "runas",
                    WindowStyle = ProcessWindowStyle.Hidden
                });
                await process!.WaitForExitAsync();
                return process.ExitCode;
            }
            catch (Win32Exception e)
            {
                return e.NativeErrorCode;
            }
        }
    }
}
