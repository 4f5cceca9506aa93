/*
 * Checks four screen rules, each with its own substitutes and recorders: the organization id
 * pattern, the MFA code input's filtering and sign-in, the shell's window switching on
 * supportability and navigation commands, and retrying a failed VPN protocol change from a dialog.
 * The extern alias makes IAnalytics resolve from the assembly referenced as app.
 */
extern alias app;

using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using CalsaTra.Dialogs;
using CalsaTra.Domain2.AppVersioning;
using CalsaTra.Domain2.Exceptions;
using CalsaTra.Domain2.LoginFlow;
using CalsaTra.Domain2.LoginFlow.Organization;
using CalsaTra.Domain2.MfaShared;
using CalsaTra.Domain2.Settings.VpnProtocol;
using CalsaTra.General.Screens;
using CalsaTra.Mfa.Login;
using CalsaTra.Resources;
using CalsaTra.Settings;
using CalsaTra.Shell;
using NSubstitute;
using IAnalytics = app::CalsaTra.Domain.Analytics.IAnalytics;

namespace CalsaTra.Tests
{
    /// <summary>The rules the login, MFA and settings screens and the window switcher rest on.</summary>
    public class AppScreenRulesTests
    {
        [Fact]
        public void OrganizationIdAllowsOnlyLettersDigitsDotUnderscoreAndHyphen()
        {
            var validation = new OrgIdValidation();

            // The accepted id mixes capitals, a digit, a hyphen, a dot and an underscore; the
            // rejected one fails only on its space.
            Assert.True(validation.DoesMatchPattern("Acme-2.org_x"));
            Assert.False(validation.DoesMatchPattern("acme corp"));
        }

        [Fact]
        public void MfaCodeInputBlanksRejectedCharactersAndSignsInOnlyWithAFullCode()
        {
            var loginFlow = Substitute.For<ILoginFlow>();
            var screen = new LoginMfaAppViewModel(new RecordingEvents(), new RecordingLog(), Substitute.For<IAnalytics>(), loginFlow);

            // The letter is blanked to a space and the typed space stays, so "12a 56" becomes "12
            // 56" with a single digits-only error and no login call.
            screen.VerificationCode = "12a 56";

            Assert.Equal("12  56", screen.VerificationCode);
            Assert.Equal(Texts.ValidationOnlyDigits, Assert.Single(screen.GetErrors(nameof(screen.VerificationCode)).Cast<string>()));
            Assert.Empty(loginFlow.ReceivedCalls());

            // A full six-digit code clears the errors and signs in exactly once, with null as the
            // first argument.
            screen.VerificationCode = "123456";

            Assert.False(screen.HasErrors);
            loginFlow.Received(1).LoginMfa(null, "123456", Arg.Any<MfaType>());
        }

        [Fact]
        public async Task ShellShowsLoadingUntilSupportabilityIsKnownAndTheCriticalWindowWhileCritical()
        {
            var windowManager = Substitute.For<IWindowManager>();
            // There is one substitute per window type, each reporting its own type, so the shown
            // list can record which window each call opened.
            var windows = Enum.GetValues<OnlyOneActiveWindowType>().ToDictionary(t => t, t =>
            {
                var window = Substitute.For<IOnlyOneActiveWindow>();
                window.Type.Returns(t);
                window.GetInitialWindowSettings().Returns(new ExpandoObject());
                return window;
            });
            var shell = new Shell.Shell(windowManager, windows.Values);
            var shown = new List<OnlyOneActiveWindowType>();
            // Arg.Do records every window passed to ShowWindowAsync, in call order.
            windowManager.ShowWindowAsync(Arg.Do<object>(w => shown.Add(((IOnlyOneActiveWindow)w).Type)), Arg.Any<object>(), Arg.Any<IDictionary<string, object>>())
                .Returns(Task.CompletedTask);

            await shell.Handle(new UserLoggedInEvent("acme", true));
            await shell.Handle(new AppSupportabilityInfoChangedEvent(SupportabilityLevel.Supported));
            await shell.Handle(new GoToSettingsCmd());
            await shell.Handle(new AppSupportabilityInfoChangedEvent(SupportabilityLevel.Critical));
            await shell.Handle(new GoToMainCmd());
            await shell.Handle(new AppSupportabilityInfoChangedEvent(SupportabilityLevel.Warning));

            // Six events give five windows: Loading after login while supportability is unknown,
            // Main on Supported, Settings, AppVersionCritical on Critical, nothing for GoToMain
            // while critical, then Main on Warning.
            Assert.Equal(new[]
            {
                OnlyOneActiveWindowType.Loading,
                OnlyOneActiveWindowType.Main,
                OnlyOneActiveWindowType.Settings,
                OnlyOneActiveWindowType.AppVersionCritical,
                OnlyOneActiveWindowType.Main,
            }, shown);
        }

        [Fact]
        public async Task TryAgainAfterAFailedProtocolChangeSetsTheProtocolAgain()
        {
            var setting = Substitute.For<IVpnProtocolSetting>();
            setting.GetConflict(Arg.Any<VpnProtocolSettingSelection>()).Returns(ProtocolChangeConflict.None);
            // The first call throws and the second completes, so only a retry can succeed.
            setting.SetVpnProtocol(default, default).ReturnsForAnyArgs(
                Task.FromException(new OtherDomainException("engine busy")), Task.CompletedTask);
            var dialogs = Substitute.For<IDialogs>();
            // The dialog substitute runs the primary action and then returns whether the dialog
            // may close.
            dialogs.Show(Arg.Any<GeneralDialogViewModel>()).Returns(async call =>
            {
                var dialog = call.Arg<GeneralDialogViewModel>();
                await dialog.PrimaryAction();
                return (bool?)await dialog.CanCloseAsync();
            });
            var screen = new VpnProtocolSettingsViewModel(new RecordingEvents(), new RecordingLog(), Substitute.For<IAnalytics>(), setting, dialogs);

            await screen.SelectProtocol(VpnProtocolSettingSelection.ValsaLia);

            // Two calls are expected, the failed one and the retry, both with the same selection
            // and no conflict.
            await setting.Received(2).SetVpnProtocol(VpnProtocolSettingSelection.ValsaLia, ProtocolChangeConflict.None);
        }
    }
}
