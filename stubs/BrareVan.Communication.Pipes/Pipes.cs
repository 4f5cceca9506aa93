// Replacement for the maker's named-pipe library: only the members this repository calls.
using System;

namespace BrareVan.Communication.Pipes
{
    /// <summary>The name a process serves its pipe under; the operating-system pipe carries the same name.</summary>
    public sealed record PipePublicName(string Name)
    {
        public override string ToString() => Name;
    }

    /// <summary>The handler on the other side threw; the message is "&lt;ExceptionSimpleName&gt;: &lt;Message&gt;".</summary>
    public class PipeServerException(string message) : Exception(message);

    /// <summary>The pipe cannot be reached, or the other side has no handler ("No handler for &lt;type&gt;").</summary>
    public class PipeInvalidOperationException(string message, Exception innerException = null) : Exception(message, innerException);

    /// <summary>The caller's token cancelled the operation.</summary>
    public class PipeOperationException(string message, Exception innerException = null) : Exception(message, innerException);

    /// <summary>No reply came within the query's timeout.</summary>
    public class PipeTimeoutException(string message) : Exception(message);
}
