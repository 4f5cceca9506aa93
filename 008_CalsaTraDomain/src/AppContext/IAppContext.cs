namespace CalsaTra.Domain.AppContext
{
    public interface IAppContext
    {
        bool IsUserLoggedOrLoggingIn { get; }
    }
}
