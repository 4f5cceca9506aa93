using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using CalsaTra.Domain2.AppVersioning;
using CalsaTra.Domain2.LoginFlow;
using CalsaTra.Domain2.LoginFlow.Organization;
using CalsaTra.General.Helpers;
using CalsaTra.General.Screens;
using CalsaTra.Shell;
using NSubstitute;

namespace CalsaTra.Tests
{
    /// <summary>The rules the login and MFA screens and the window switcher rest on.</summary>
    public class AppScreenRulesTests
    {
        [Fact]
        public void OrganizationIdAllowsOnlyLettersDigitsDotUnderscoreAndHyphen()
        {
            var validation = new OrgIdValidation();

            Assert.True(validation.DoesMatchPattern("Acme-2.org_x"));
            Assert.False(validation.DoesMatchPattern("acme corp"));
        }

        [Fact]
        public void MfaCodeInputBlanksRejectedCharactersAndCountsOnlyFullCodes()
        {
            var helper = new B2BValidationHelper(6, "digits only", char.IsDigit);
            var errors = new List<ValidationErrorEventArgs>();
            helper.ValidationErrorOccurred += (_, e) => errors.Add(e);

            Assert.Equal("12  56", helper.FixValue("12a 56", "VerificationCode"));
            Assert.Equal(("digits only", "VerificationCode"), (Assert.Single(errors).Error, errors[0].PropertyName));
            Assert.Equal("123456", helper.FixValue("123456"));
            Assert.Single(errors);

            Assert.True(helper.IsRequiredLength("123456"));
            Assert.False(helper.IsRequiredLength("12 456"));
            Assert.False(helper.IsRequiredLength("1234567"));
            Assert.False(helper.IsRequiredLength(null));
        }

        [Fact]
        public async Task ShellShowsLoadingUntilSupportabilityIsKnownAndTheCriticalWindowWhileCritical()
        {
            var windowManager = Substitute.For<IWindowManager>();
            var windows = Enum.GetValues<OnlyOneActiveWindowType>().ToDictionary(t => t, t =>
            {
                var window = Substitute.For<IOnlyOneActiveWindow>();
                window.Type.Returns(t);
                window.GetInitialWindowSettings().Returns(new ExpandoObject());
                return window;
            });
            var shell = new Shell.Shell(windowManager, windows.Values);
            var shown = new List<OnlyOneActiveWindowType>();
            windowManager.ShowWindowAsync(Arg.Do<object>(w => shown.Add(((IOnlyOneActiveWindow)w).Type)), Arg.Any<object>(), Arg.Any<IDictionary<string, object>>())
                .Returns(Task.CompletedTask);

            await shell.Handle(new UserLoggedInEvent("acme", true));
            await shell.Handle(new AppSupportabilityInfoChangedEvent(SupportabilityLevel.Supported));
            await shell.Handle(new GoToSettingsCmd());
            await shell.Handle(new AppSupportabilityInfoChangedEvent(SupportabilityLevel.Critical));
            await shell.Handle(new GoToMainCmd());
            await shell.Handle(new AppSupportabilityInfoChangedEvent(SupportabilityLevel.Warning));

            Assert.Equal(new[]
            {
                OnlyOneActiveWindowType.Loading,
                OnlyOneActiveWindowType.Main,
                OnlyOneActiveWindowType.Settings,
                OnlyOneActiveWindowType.AppVersionCritical,
                OnlyOneActiveWindowType.Main,
            }, shown);
        }
    }
}
