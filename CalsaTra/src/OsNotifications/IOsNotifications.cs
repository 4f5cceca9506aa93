/*
 * Message and title are expression trees of Func<string>, not plain strings; the title, both
 * format arrays and the icon path are optional.
 */
using System.Linq.Expressions;

namespace CalsaTra.OsNotifications
{
    public interface IOsNotifications
    {
        void Show(Expression<System.Func<string>> message, object[] messageStringFormatParams = null, Expression<System.Func<string>> title = null, object[] titleStringFormatParams = null, string customIconRelativePath = null);
    }
}
