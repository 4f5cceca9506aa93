/*
 * Window kinds, plus a contract for a window identified by one of them that can be force-closed
 * and asked for its initial settings as a dynamic ExpandoObject.
 */
using System.Dynamic;
using System.Threading.Tasks;

namespace CalsaTra.General.Screens
{
    public enum OnlyOneActiveWindowType
    {
        Login,
        Main,
        Settings,
        AppVersionCritical,
        Loading,
        NoInternetAccess
    }

    public interface IOnlyOneActiveWindow
    {
        OnlyOneActiveWindowType Type { get; }

        Task ForceClose();
        Task<ExpandoObject> GetInitialWindowSettings();
    }
}
