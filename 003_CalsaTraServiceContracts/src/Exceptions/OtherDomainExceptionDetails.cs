using System.Runtime.Serialization;

namespace CalsaTra.ServiceContracts.Exceptions
{
    [DataContract]
    public class OtherDomainExceptionDetails : WrappedExceptionDetailsBase
    {
    }
}
