namespace CalsaTra.Domain.Api.Models
{
    /// <summary>
    /// The smart access DNS name of a device and its fully qualified form.
    /// </summary>
    public class SmartAccessInfo
    {
        public string SmartAccessName { get; set; }
        /// <summary>
        /// Name and FQDN may each be null.
        /// </summary>
        public string SmartAccessFqdn { get; set; }
    }
}
