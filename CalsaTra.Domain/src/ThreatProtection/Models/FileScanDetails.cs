namespace CalsaTra.Domain.ThreatProtection.Models
{
    /// <summary>
    /// Outcome of scanning one file; only its name and any malware found are kept.
    /// </summary>
    public class FileScanDetails
    {
        public FileScanDetails(uint error, string filename, ulong fileSize, uint scanDuration, string malwareName)
        {
            Filename = filename;
            MalwareName = malwareName;
        }

        public string Filename { get; }

        public string MalwareName { get; }
    }
}
