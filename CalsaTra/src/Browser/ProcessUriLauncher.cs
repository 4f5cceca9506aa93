/*
 * Opens a URI through the operating system shell: StartInfoFor builds the start info from the
 * absolute URI, and Launch starts it and disposes the process handle at once.
 */
using System;
using System.Diagnostics;

namespace CalsaTra.Browser
{
    public class ProcessUriLauncher : IUriLauncher
    {
        public void Launch(Uri uri)
        {
            using (Process.Start(StartInfoFor(uri)))
            {
            }
        }

        public static ProcessStartInfo StartInfoFor(Uri uri)
        {
            return new ProcessStartInfo((uri ?? throw new ArgumentNullException(nameof(uri))).AbsoluteUri)
            {
                // Shell execution is what lets a web address, rather than an executable path, be
                // handed to its default handler.
                UseShellExecute = true,
            };
        }
    }
}
