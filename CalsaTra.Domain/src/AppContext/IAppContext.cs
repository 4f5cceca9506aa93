namespace CalsaTra.Domain.AppContext
{
    /// <summary>
    /// Tells whether a user is logged in or logging in.
    /// </summary>
    public interface IAppContext
    {
        bool IsUserLoggedOrLoggingIn { get; }
    }
}
