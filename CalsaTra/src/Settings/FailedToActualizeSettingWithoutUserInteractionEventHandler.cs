/*
 * Shows an error dialog whenever a FailedToActualizeSettingEvent arrives, using the exception text
 * from the event as the description and a title that GetErrorTitle picks from the failed action
 * type.
 */
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Domain2.Settings.FailedActualization;
using CalsaTra.Dialogs;
using CalsaTra.Resources;
using static CalsaTra.Domain2.Settings.FailedActualization.FailedToActualizeSettingEvent;

namespace CalsaTra.Settings
{
    public class FailedToActualizeSettingWithoutUserInteractionEventHandler : IListen<FailedToActualizeSettingEvent>
    {
        private readonly IDialogs _dialogs;

        public FailedToActualizeSettingWithoutUserInteractionEventHandler(IDialogs dialogs)
        {
            _dialogs = dialogs;
        }

        public async Task Handle(FailedToActualizeSettingEvent e)
        {
            await _dialogs.ShowErrorDefaultDescription(
                GetErrorTitle(e.FailedAction),
                errorDescription: e.ExceptionToString);
        }

        /// <summary>
        /// Auto-start failures get their own title and every other action type gets the generic
        /// one; the title is returned as an expression over the text resource, which is the form
        /// the dialog call takes.
        /// </summary>
        private Expression<Func<string>> GetErrorTitle(FailedActionType type)
        {
            return type == FailedActionType.IsAutoStartEnabledSetting
                ? () => Texts.ErrorAccessingAutoStart
                : () => Texts.ErrorFailedToApplySomeSetting;
        }
    }
}
