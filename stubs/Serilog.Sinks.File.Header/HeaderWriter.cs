// Stand-in for the Serilog.Sinks.File.Header package (not served): only the members this repository calls.
using System.IO;
using System.Text;

namespace Serilog.Sinks.File.Header
{
    /// <summary>File lifecycle hook that writes a header line at the start of each new (empty) log file.</summary>
    public class HeaderWriter : FileLifecycleHooks
    {
        private readonly string _header;

        public HeaderWriter(string header)
        {
            _header = header;
        }

        public override Stream OnFileOpened(Stream underlyingStream, Encoding encoding)
        {
            if (underlyingStream.Length == 0)
            {
                var writer = new StreamWriter(underlyingStream, encoding, 1024, leaveOpen: true);
                writer.WriteLine(_header);
                writer.Flush();
            }

            return underlyingStream;
        }
    }
}
