using System.Runtime.Serialization;

namespace CalsaTra.ServiceContracts.Exceptions
{
    [DataContract]
    public class ThreatProtectExceptionDetails : WrappedExceptionDetailsBase
    {
    }
}
