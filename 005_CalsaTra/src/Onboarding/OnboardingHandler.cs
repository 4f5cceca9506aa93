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
        await _dialogs.Show(new GeneralDialogViewModel(
            title: () => Texts.AgreeTos,
            body: () => Texts.AgreeTosDescription,
            confirmButtonText: () => Texts.ButtonAgreeAndContinue,
            cancelButtonText: () => Texts.ButtonDisagree,
            confirmCallback: () => SyncTask.Run(()=> _onboarding.CompleteTos(true)),
            cancelCallback: () => SyncTask.Run(()=> _onboarding.CompleteTos(false)),
            contentInformationLinkCallback: () => SyncTask.Run(()=> _events.PublishAndForget(new GoToTosCmd())),
            closable: true
        ));
    }

    /// <summary>
    /// Privacy dialog cannot be closed, and both buttons record acceptance.
    /// </summary>
    public async Task Handle(PrivacyPolicyRequestedEvent e)
    {
        await _dialogs.Show(new GeneralDialogViewModel(
            title: () => Texts.AgreePrivacyPolicy,
            body: () => Texts.AgreePrivacyPolicyDescription,
            confirmButtonText: () => Texts.ButtonAgreeAndContinue,
            confirmCallback: () => SyncTask.Run(() =>
            {
                _onboarding.CompletePrivacyPolicy(true);
            }),
            cancelCallback: () => SyncTask.Run(() =>
            {
                //effectively same behaviour as closing the dialog.
                _onboarding.CompletePrivacyPolicy(true);
            }),
            contentInformationLinkCallback: () => SyncTask.Run(() =>
            {
                _events.PublishAndForget(new GoToPrivacyPolicyCmd());
            }),
            closable: false,
            synchronizationEnabled: true
        ));
    }
}
