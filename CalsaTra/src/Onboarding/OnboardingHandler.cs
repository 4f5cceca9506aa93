/*
 * Turns requests for the terms and privacy policy into consent dialogs and records the answer
 * through the onboarding service. Each handler builds a dialog model whose button callbacks call
 * the matching completion method, and whose description-link callback publishes a navigation
 * command. The handler's task finishes when the dialog service's Show task does.
 */
using System;
using System.Threading.Tasks;
using DalnoTro.Utils;
using CalsaTra.Browser;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Dialogs;
using CalsaTra.Domain2.User;
using CalsaTra.Resources;

namespace CalsaTra.Onboarding;

public class OnboardingHandler :
    IListen<TosRequestedEvent>,
    IListen<PrivacyPolicyRequestedEvent>
{
    private readonly IDialogs _dialogs;
    private readonly IEvents _events;
    private readonly IOnboarding _onboarding;

    /// <summary>
    /// All three services are injected and stored as they are; the class keeps no other state.
    /// </summary>
    public OnboardingHandler(IDialogs dialogs, IEvents events, IOnboarding onboarding)
    {
        _dialogs = dialogs;
        _events = events;
        _onboarding = onboarding;
    }

    /// <summary>
    /// Terms dialog: confirm records acceptance, cancel records refusal, and closing is allowed.
    /// </summary>
    public async Task Handle(TosRequestedEvent e)
    {
        // Each button callback is a lambda that returns a task wrapping the recording call, so
        // nothing is recorded until the callback is invoked.
        await _dialogs.Show(new GeneralDialogViewModel(
            title: () => Texts.AgreeTos,
            description: () => Texts.AgreeTosDescription,
            primaryButtonText: () => Texts.ButtonAgreeAndContinue,
            secondaryButtonText: () => Texts.ButtonDisagree,
            primaryButtonAction: () => SyncTask.Run(()=> _onboarding.CompleteTos(true)),
            secondaryButtonAction: () => SyncTask.Run(()=> _onboarding.CompleteTos(false)),
            descriptionUriAction: () => SyncTask.Run(()=> _events.PublishAndForget(new GoToTosCmd())),
            isCloseButtonHidden: false
        ));
    }

    /// <summary>
    /// Privacy dialog cannot be closed, and both buttons record acceptance.
    /// </summary>
    public async Task Handle(PrivacyPolicyRequestedEvent e)
    {
        // Only primary button text is passed here, yet a secondary action is still supplied.
        await _dialogs.Show(new GeneralDialogViewModel(
            title: () => Texts.AgreePrivacyPolicy,
            description: () => Texts.AgreePrivacyPolicyDescription,
            primaryButtonText: () => Texts.ButtonAgreeAndContinue,
            primaryButtonAction: () => SyncTask.Run(() =>
            {
                _onboarding.CompletePrivacyPolicy(true);
            }),
            secondaryButtonAction: () => SyncTask.Run(() =>
            {
                //effectively same behaviour as closing the dialog.
                _onboarding.CompletePrivacyPolicy(true);
            }),
            descriptionUriAction: () => SyncTask.Run(() =>
            {
                // The link publishes a navigation command without awaiting its handlers and
                // records no answer.
                _events.PublishAndForget(new GoToPrivacyPolicyCmd());
            }),
            isCloseButtonHidden: true
        ));
    }
}
