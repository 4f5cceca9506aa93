/*
 * Lets the user enter an organization id, checks it against a maximum length and a pattern, and
 * fetches the authentication methods for it. A fetch that returns at least one method is published
 * as AuthenticationMethodsLoadedEvent for the login window. Failures become an error on the id
 * field, a screen-level error, or an error dialog. IsBusy and a cancellation token source track
 * the one fetch that may be running, and CancelGetAuthenticationMethods aborts it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CalsaTra.Localization;
using System.ComponentModel;
using CalsaTra.Dialogs;
using CalsaTra.Domain.Analytics;
using CalsaTra.Domain.Analytics.Requests;
using CalsaTra.Domain2.Exceptions;
using CalsaTra.Domain2.LoginFlow;
using CalsaTra.Domain2.LoginFlow.Organization;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Log;
using CalsaTra.General.Screens;
using CalsaTra.Resources;

namespace CalsaTra.Authentication.Organization
{
    public class OrganizationViewModel : B2BScreen
    {
        private readonly IOrganizations _organizations;
        private readonly IDialogs _dialogs;
        private readonly IOrgIdValidation _orgIdValidation;
        /// <summary>
        /// Source for the fetch in progress, or null when no fetch is running or it was cancelled.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        private string _organizationId;
        private bool _isBusy;

        public OrganizationViewModel(IEvents events,
            IOrganizations organizations,
            IDialogs dialogs,
            IOrgIdValidation orgIdValidation,
            ILog log,
            IAnalytics analytics)
            : base(events, log, analytics)
        {
            DisplayName = string.Format(Texts.AccessibilityLoginFlowTemplate, Texts.OrganizationIdLabel);

            _organizations = organizations;
            _dialogs = dialogs;
            _orgIdValidation = orgIdValidation;

            // Keeps the bound CanGetAuthenticationMethods value in step with the two properties it
            // reads.
            PropertyChanged += (sender, args) =>
            {
                if (args.PropertyName == nameof(OrganizationId) || args.PropertyName == nameof(IsBusy))
                {
                    NotifyOfPropertyChange(nameof(CanGetAuthenticationMethods));
                }
            };
        }

        public string OrganizationId
        {
            get => _organizationId;
            set
            {
                ClearAssociatedProperties();

                // Input is trimmed before it is stored. Once an error is shown for the id, each
                // real change re-validates it, so the error clears or updates while the user
                // types; an unchanged value skips this.
                var validate = Set(ref _organizationId, value?.Trim());

                if (validate && HasSingleErrorFor(nameof(OrganizationId)))
                {
                    SilentValidateInput();
                }
            }
        }

        public bool IsBusy
        {
            get => _isBusy;
            private set => Set(ref _isBusy, value);
        }

        /// <summary>
        /// Needs at least three characters. A null id gives false, because a lifted comparison with
        /// null is false.
        /// </summary>
        public bool CanGetAuthenticationMethods => OrganizationId?.Length > 2 && !IsBusy;

        public async Task GetAuthenticationMethodsAsync()
        {
            if (IsBusy)
            {
                return;
            }

            // ValidateInput runs first, so an invalid id still shows its error when the command is
            // invoked.
            if (!ValidateInput() || !CanGetAuthenticationMethods)
            {
                return;
            }

            Log.Info("User: Login organization");

            IsBusy = true;

            // The local copy identifies this call's source. If a cancel or a later call replaces
            // the field, the finally below leaves the newer value alone.
            var cancellationTokenSource = _cancellationTokenSource = new CancellationTokenSource();
            try
            {
                IEnumerable<AuthenticationMethodType> authenticationMethods;
                try
                {
                    authenticationMethods = await _organizations.GetAuthenticationMethods(OrganizationId, _cancellationTokenSource.Token);
                }
                finally
                {
                    // Busy is cleared whatever the outcome, so the user can retry.
                    IsBusy = false;

                    if (cancellationTokenSource == _cancellationTokenSource)
                    {
                        _cancellationTokenSource = null;
                    }
                }

                Log.Info("OrganizationEntered result: " + string.Join(", ", authenticationMethods));

                // An empty result becomes an error dialog instead of an event, so the login window
                // never gets an empty method list from here.
                if (!authenticationMethods.Any())
                {
                    await _dialogs.ShowError(() => Texts.RetrievedZeroAuthenticationMethods);
                }
                else
                {
                    await Events.Publish(new AuthenticationMethodsLoadedEvent(OrganizationId, authenticationMethods));
                }

                // Analytics counts the attempt as successful only when methods were returned.
                Analytics.Log(new EnterOrganizationAttempt(authenticationMethods.Any()));
            }
            catch (RemoteErrorException e)
            {
                // An error reported by the server replaces any earlier message and is shown on the
                // id field.
                ClearMainError();
                ClearSinglePropertyError();
                SetSinglePropertyError(e.GetTranslatedMessage(), nameof(OrganizationId));
                Analytics.Log(new EnterOrganizationAttempt(false));
            }
            catch (OperationCanceledException)
            {
                // Cancellation is only logged; no error and no analytics entry is recorded.
                Log.Info("OrganizationEntered cancelled");
            }
            catch (DomainException)
            {
                SetMainErrorWithoutProperties(Texts.FailedRetrieveAuthenticationMethods);
                Analytics.Log(new EnterOrganizationAttempt(false));
            }
        }

        public async void GetAuthenticationMethods()
        {
            await GetAuthenticationMethodsAsync();
        }

        public void CancelGetAuthenticationMethods()
        {
            Log.Info("User: Cancel login organization");

            _cancellationTokenSource?.Cancel();
            // Dropping the reference lets a later fetch start with a new source.
            _cancellationTokenSource = null;
        }

        public bool ValidateInput()
        {
            // Clearing first matters for short ids, which the silent check passes without touching
            // errors, so no earlier error stays behind.
            ClearSinglePropertyError();

            return SilentValidateInput();
        }

        protected async override Task OnActivateAsync(CancellationToken cancellationToken)
        {
            Analytics.Log(new ShowOnboardingScreen());

            await base.OnActivateAsync(cancellationToken);
        }

        /// <summary>
        /// Ids of two characters or fewer, for example "ab", pass without a pattern check, because
        /// CanGetAuthenticationMethods already blocks them. A null id fails, because both lifted
        /// comparisons are false. Longer ids must fit within MaxLength and match the pattern;
        /// otherwise a format error is set on the field.
        /// </summary>
        private bool SilentValidateInput()
        {
            if (OrganizationId?.Length <= 2)
            {
                return true;
            }

            var isMatches = OrganizationId?.Length <= _orgIdValidation.MaxLength &&
                            _orgIdValidation.DoesMatchPattern(OrganizationId);

            if (isMatches)
            {
                ClearSinglePropertyError();
                return isMatches;
            }

            SetSinglePropertyError(Texts.ErrorOrganizationFormat, nameof(OrganizationId));

            return isMatches;
        }
    }
}
