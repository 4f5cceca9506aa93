/*
 * Remote error exception that always passes the fixed error code 1170.
 */
using System;

namespace CalsaTra.Domain2.Exceptions;

public class DeviceLimitReachedException : RemoteErrorException
{
    public DeviceLimitReachedException(string message, Exception ex) : base(message, ex, 1170) { }
}
