using System.Runtime.Serialization;

namespace CalsaTra.ServiceContracts.Exceptions
{
    [DataContract]
    public abstract class WrappedExceptionDetailsBase
    {
    }
}
