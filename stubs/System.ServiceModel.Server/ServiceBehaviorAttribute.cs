// Stand-in for the server side of WCF (System.ServiceModel of the .NET Framework): only the members this repository calls.
namespace System.ServiceModel
{
    /// <summary>
    /// How many service instances serve the incoming calls.
    /// </summary>
    public enum InstanceContextMode
    {
        Single = 2
    }

    /// <summary>
    /// Instancing, concurrency and fault details of a service class.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceBehaviorAttribute : Attribute
    {
        public InstanceContextMode InstanceContextMode { get; set; }

        public ConcurrencyMode ConcurrencyMode { get; set; }

        public bool IncludeExceptionDetailInFaults { get; set; }
    }
}
