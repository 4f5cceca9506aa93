using System;

namespace CalsaTra.ServiceContracts.Exceptions
{
    public class OtherDomainException : ServerHandledException
    {
        public OtherDomainException(Exception innerException) : base(innerException.Message, innerException)
        {
        }
    }
}
