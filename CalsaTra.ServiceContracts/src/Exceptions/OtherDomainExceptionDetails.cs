using System.Runtime.Serialization;

namespace CalsaTra.ServiceContracts.Exceptions
{
    /// <summary>
    /// Fault details for a domain error that has no contract type of its own.
    /// </summary>
    [DataContract]
    public class OtherDomainExceptionDetails : WrappedExceptionDetailsBase
    {
    }
}
