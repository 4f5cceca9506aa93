using System.Runtime.Serialization;

namespace CalsaTra.ServiceContracts.Exceptions
{
    /// <summary>
    /// Fault details of the threat protection service calls.
    /// </summary>
    [DataContract]
    public class ThreatProtectExceptionDetails : WrappedExceptionDetailsBase
    {
    }
}
