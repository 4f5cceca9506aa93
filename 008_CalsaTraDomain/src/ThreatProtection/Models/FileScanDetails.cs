namespace CalsaTra.Domain.ThreatProtection.Models
{
    /// <summary>
    /// Outcome of scanning one file: error code, name, size, scan duration and any malware found.
    /// </summary>
    public class FileScanDetails
    {
        public FileScanDetails(uint error, string filename, ulong fileSize, uint scanDuration, string malwareName)
        {
            Error = error;
            Filename = filename;
            FileSize = fileSize;
            ScanDuration = scanDuration;
            MalwareName = malwareName;
        }

        public uint Error { get; }

        public string Filename { get; }

        public ulong FileSize { get; }

        public uint ScanDuration { get; }

        public string MalwareName { get; }
    }
}
