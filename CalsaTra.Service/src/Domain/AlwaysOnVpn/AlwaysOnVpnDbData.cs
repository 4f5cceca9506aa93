namespace CalsaTra.Service.Domain.AlwaysOnVpn
{
    /// <summary>
    /// This object contains information that is stored/retrieved in/from the DB between sessions.
    /// </summary>
    public class AlwaysOnVpnDbData
    {
        /// <summary>
        /// Both flags default to false on a new instance.
        /// </summary>
        public bool IsOn { get; set; }
        public bool IsForced { get; set; }
    }
}
