/*
 * Runs a service's start and stop actions inside a console process, blocking between them until
 * the user presses Enter. Run invokes the start action and waits, then invokes the stop action in
 * a finally block. On Windows, a console is allocated through kernel32 and Console output is
 * redirected to an autoflushing writer over the standard output handle, so each line appears at
 * once. On other systems the existing console is used as is.
 */
using Microsoft.Win32.SafeHandles;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace CalsaTra.Service.DebugMocks
{
    /// <summary>
    /// Helps to emulate windows service when setup is impossible.
    /// In particularity used when debugging in Visual Studio.
    /// </summary>
    class ConsoleApplicationRunner
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr GetStdHandle(int nStdHandle);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        private static extern int AllocConsole();

        private const int STD_OUTPUT_HANDLE = -11;
        private const int MY_CODE_PAGE = 437;

        public static void Run(Action startAction, Action stopAction)
        {
            try
            {
                startAction.Invoke();
                WaitForExit();
            }
            finally
            {
                // Runs even when startAction or the wait throws, so a partial start-up is still
                // torn down before the exception propagates.
                stopAction.Invoke();
            }
        }

        private static void WaitForExit()
        {
            if (OperatingSystem.IsWindows())
            {
                InitializeConsole();
            }

            Console.WriteLine("Service is started as console application. Press enter to exit.");
            // Blocks the calling thread until a line is read; the stop action runs only after this
            // returns.
            Console.ReadLine();
        }

        private static void InitializeConsole()
        {
            AllocConsole();
            // The handle is fetched after AllocConsole, so it refers to the newly allocated
            // console's output.
            var safeFileHandle = new SafeFileHandle(GetStdHandle(STD_OUTPUT_HANDLE), true);
            var fileStream = new FileStream(safeFileHandle, FileAccess.Write);
            var encoding = Encoding.GetEncoding(MY_CODE_PAGE);
            // The encoding is taken from MY_CODE_PAGE, and AutoFlush pushes each write straight
            // through to the console.
            var standardOutput = new StreamWriter(fileStream, encoding) { AutoFlush = true };
            Console.SetOut(standardOutput);
        }
    }
}
