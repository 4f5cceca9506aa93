/*
 * Shows consent dialogs for the terms of service and the privacy policy when their request events
 * arrive, and turns the user's button choices into further events on the shared event bus. Each
 * handler builds a dialog model and awaits showing it; the button callbacks publish their events
 * later, when pressed. Texts are passed as lambdas, so they are read when the dialog evaluates
 * them.
 */
using System.Linq.Expressions;
using System.Threading.Tasks;
using DalnoTro.Utils;
using CalsaTra.Browser;
using CalsaTra.Dialogs;
using CalsaTra.Domain.Events;
using CalsaTra.Domain.User.Events;
using CalsaTra.Resources;

namespace CalsaTra.ToS;

public class Onboarding : IListen<TosRequestedEvent>,
                          IListen<PrivacyPolicyRequestedEvent>
{
    private readonly IDialogs _dialogs;
    private readonly IEvents _events;

    public Onboarding(IDialogs dialogs, IEvents events)
    {
        _dialogs = dialogs;
        _events = events;
    }

    /// <summary>
    /// Agreeing publishes TosCompletedEvent(true) and disagreeing publishes
    /// TosCompletedEvent(false). The extra button publishes GoToTosCmd so the terms can be opened
    /// without answering.
    /// </summary>
    public async Task Handle(TosRequestedEvent a)
    {
        await _dialogs.Show
            (
             new GeneralDialogViewModel
             (
              title: () => Texts.AgreeTos,
              content: () => Texts.AgreeTosDescription,
              okButton: () => Texts.ButtonAgreeAndContinue,
              cancelButton: () => Texts.ButtonDisagree,
              okAction: () => SyncTask.Run(() => _events.PublishAndForget(new TosCompletedEvent(true))),
              cancelAction: () => SyncTask.Run(() => _events.PublishAndForget(new TosCompletedEvent(false))),
              buttonAction: () => SyncTask.Run(() => _events.PublishAndForget(new GoToTosCmd())),
              isDismissButtonVisible: true
             )
            )
            ;
    }

    /// <summary>
    /// Agreeing publishes PrivacyPolicyCompletedEvent(true). The extra button publishes
    /// GoToPrivacyPolicyCmd.
    /// </summary>
    public async Task Handle(PrivacyPolicyRequestedEvent a)
    {
        await _dialogs.Show
            (
             new GeneralDialogViewModel
             (
              title: () => Texts.AgreePrivacyPolicy,
              content: () => Texts.AgreePrivacyPolicyDescription,
              okButton: () => Texts.ButtonAgreeAndContinue,
              okAction: () => SyncTask.Run(() => _events.PublishAndForget(new PrivacyPolicyCompletedEvent(true))),
              cancelAction: () => SyncTask.Run(() => _events.PublishAndForget(new PrivacyPolicyCompletedEvent(true))),
              buttonAction: () => SyncTask.Run(() => _events.PublishAndForget(new GoToPrivacyPolicyCmd())),
              isCloseOkButtonDialog: true
             )
            )
            ;
    }
}
