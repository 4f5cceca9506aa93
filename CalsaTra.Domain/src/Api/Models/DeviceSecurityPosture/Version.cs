namespace CalsaTra.Domain.Api.Models.DeviceSecurityPosture
{
    /// <summary>
    /// Represents shortened Semantic Versioning
    /// (without prerelease and build metadata).
    /// </summary>
    public class Version
    {
        /// <summary>
        /// Minor and Patch may be null, which lets a version be given as "2" or "2.1" as well as
        /// "2.1.3".
        /// </summary>
        public Version(int major, int? minor, int? patch)
        {
            Major = major;
            Minor = minor;
            Patch = patch;
        }

        public int  Major;
        public int? Minor;
        public int? Patch;
    }
}
