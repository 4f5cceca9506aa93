namespace CalsaTra.Common.Infra.Boot.Native
{
    /// <summary>
    /// Loads native libraries on its first use; every implementation is resolved once at start.
    /// </summary>
    public interface ILoadNativeFiles
    {
    }
}
