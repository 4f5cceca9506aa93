namespace CalsaTra.Domain2.Exceptions;

/// <summary>
/// An exception that occurs when there's a problem with the communication with either
/// our external services or local service.
/// </summary>
public class UnknownCommunicationException : DomainException { }
