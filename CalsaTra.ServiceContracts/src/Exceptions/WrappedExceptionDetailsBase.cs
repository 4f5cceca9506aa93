using System.Runtime.Serialization;

namespace CalsaTra.ServiceContracts.Exceptions
{
    /// <summary>
    /// Base of the fault details the service contracts declare.
    /// </summary>
    [DataContract]
    public abstract class WrappedExceptionDetailsBase
    {
    }
}
