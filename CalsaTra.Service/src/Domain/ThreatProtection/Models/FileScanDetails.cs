/*
 * Result of scanning one file in a download: status text, error code, size, duration and malware
 * name.
 */
namespace CalsaTra.Service.Domain.ThreatProtection.Models
{
    public class FileScanDetails
    {
        public bool IsMalware { get; set; }

        public string StatusString { get; set; }

        public uint Error { get; set; }

        public string Filename { get; set; }

        public ulong FileSize { get; set; }

        public uint ScanDuration { get; set; }

        public string MalwareName { get; set; }
    }
}
