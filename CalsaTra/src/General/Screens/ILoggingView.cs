/*
 * Contract with a set-only Log property, so an ILog is pushed into the view.
 */
using CalsaTra.Common.Domain.Log;

namespace CalsaTra.General.Screens
{
    public interface ILoggingView
    {
        ILog Log { set; }
    }
}
