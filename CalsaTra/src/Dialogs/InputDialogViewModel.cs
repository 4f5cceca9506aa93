/*
 * Validating screen behind a dialog that asks for one text value and submits it through an async
 * primary action. Every value assigned to InputText goes through the format function and then the
 * client validation function, whose message becomes the property's single error; CanSave is
 * re-announced on each change and when busy toggles. PrimaryAction runs the submit callback, shows
 * a returned message or an exception's text as the main error, and closes with a true result only
 * on success. CanCloseAsync refuses while busy and lets the can-close callback veto any close
 * other than a successful submit.
 */
using System;
using System.Linq.Expressions;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CalsaTra.General;
using CalsaTra.General.Screens;

namespace CalsaTra.Dialogs
{
    public class InputDialogViewModel : ScreenWithValidation, IOverrideToString, IEquatable<InputDialogViewModel>
    {
        private readonly Func<string, string> _clientValidationCheck;
        private readonly Func<string, string> _inputFormat;
        private readonly Func<string, Task<string>> _primaryButtonAction;
        private readonly Func<string, Task<bool>> _canCloseAction;

        private readonly string _titlePhraseCode;
        private readonly object[] _titlePhraseParams;
        private readonly string _primaryButtonPhraseCode;

        private readonly string _inputInitialValue;

        /// <summary>
        /// True only after a successful submit; any other close stores false, which ToString prints
        /// as X.
        /// </summary>
        private bool _dialogResult;
        private string _inputText;
        private bool _isBusy;

        public InputDialogViewModel(
            // primary button, close button text/template
            Expression<Func<string>> primaryButtonText,
            // Primary Action
            // -- returns null if action succeeded and dialog must be closed
            // -- returns error message to display if action failed
            // -- throws in case of exception
            Func<string, Task<string>> primaryButtonAction,
            Expression<Func<string>> title,
            Expression<Func<string>> inputLabel = null,
            object[] titleStringFormatParams = null,
            string inputInitialValue = null,
            Func<string, string> clientValidationCheck = null,
            Func<string, string> inputFormat = null,
            Func<string, Task<bool>> canCloseAction = null,
            bool isCloseButtonHidden = false)
        {
            _titlePhraseParams = titleStringFormatParams ?? Array.Empty<object>();
            MessageTitle = title.CompileWithParams(_titlePhraseParams);
            InputLabel = inputLabel?.Compile()();
            // Throws if the expression is null or if it yields null text.
            PrimaryButtonText = primaryButtonText?.Compile()() ?? throw new ArgumentNullException(nameof(primaryButtonText));
            _primaryButtonAction = primaryButtonAction ?? throw new ArgumentNullException(nameof(primaryButtonAction));
            _clientValidationCheck = clientValidationCheck;
            _canCloseAction = canCloseAction;
            IsCloseButtonHidden = isCloseButtonHidden;
            _titlePhraseCode = title.GetTextsPhraseCode();
            _primaryButtonPhraseCode = primaryButtonText.GetTextsPhraseCode();
            // Without a format function the text passes through unchanged.
            _inputFormat = inputFormat ?? (i => i);
            // The initial value is formatted, and the setter formats it a second time; if
            // formatting twice changes the text, InputText starts out different from
            // _inputInitialValue and CanSave is true at once.
            InputText = _inputInitialValue = _inputFormat(inputInitialValue);
        }

        public string MessageTitle { get; }
        public string InputLabel { get; }
        public string PrimaryButtonText { get; }
        public bool IsCloseButtonHidden { get; }

        public string InputText
        {
            get => _inputText;
            set
            {
                // If the formatted value is unchanged, the setter returns early, keeping existing
                // errors and skipping validation.
                if (!Set(ref _inputText, _inputFormat(value)))
                    return;
                // Errors are cleared first and then rebuilt from this validation result alone.
                ClearAllErrors();
                var validationError = _clientValidationCheck?.Invoke(_inputText);
                if (!string.IsNullOrEmpty(validationError))
                    SetSinglePropertyError(validationError);
                NotifyOfPropertyChange(nameof(CanSave));
            }
        }

        public bool IsBusy
        {
            get => _isBusy;
            private set
            {
                if (Set(ref _isBusy, value))
                    NotifyOfPropertyChange(nameof(CanSave));
            }

        }

        /// <summary>
        /// Example: with initial value 'abc', typing 'abd' with no validation error while not busy
        /// enables saving; typing back to 'abc' disables it again.
        /// </summary>
        public bool CanSave => InputText != _inputInitialValue && !HasSingleErrorFor(nameof(InputText)) && !IsBusy;

        public async Task PrimaryAction()
        {
            // While the callback runs, being busy blocks saving and, through CanCloseAsync,
            // closing; the finally block resets it even when the callback throws.
            IsBusy = true;
            string errorMessage;
            try
            {
                errorMessage = await _primaryButtonAction(InputText);
            }
            catch (Exception ex)
            {
                // The exception message is shown and then rethrown to the caller, and the dialog
                // stays open.
                SetMainErrorWithoutProperties(ex.Message);
                throw;
            }
            finally
            {
                IsBusy = false;
            }

            // A null or empty return counts as success and closes with true; any other text stays
            // as the main error and the dialog stays open.
            if (!string.IsNullOrEmpty(errorMessage))
                SetMainErrorWithoutProperties(errorMessage);
            else
                await TryCloseAsync(true);
        }

        public override async Task TryCloseAsync(bool? dialogResult = null)
        {
            // A null result, as from a close without the primary button, is stored as false.
            _dialogResult = dialogResult.GetValueOrDefault();
            await base.TryCloseAsync(dialogResult);
        }

        public override async Task<bool> CanCloseAsync(CancellationToken cancellationToken = default)
        {
            if (! await base.CanCloseAsync(cancellationToken) || IsBusy)
                return false;

            // A successful submit closes without asking; otherwise a can-close callback, if set,
            // gets the current text and may veto.
            return _dialogResult || _canCloseAction == null || await _canCloseAction(InputText);
        }


        public override int GetHashCode()
        {
            // Only the title, the button text and the close flag count; input text and callbacks
            // do not.
            return MessageTitle.GetHashCode()
                   ^ PrimaryButtonText.GetHashCode()
                   ^ IsCloseButtonHidden.GetHashCode();
        }

        public bool Equals(InputDialogViewModel other)
        {
            return other.MessageTitle == MessageTitle
                   && other.PrimaryButtonText == PrimaryButtonText
                   && other.IsCloseButtonHidden == IsCloseButtonHidden;
        }

        public override bool Equals(object obj)
        {
            return obj is InputDialogViewModel other
                   && Equals(other);
        }

        public override string ToString()
        {
            var result = new StringBuilder();
            // Unlike the general dialog, no masking applies here, and the input text is printed as
            // entered.
            result.AppendLine($"Title: {_titlePhraseCode}({string.Join(", ", _titlePhraseParams)})");
            result.AppendLine($"Input: '{InputText}'");
            var answer = _dialogResult ? _primaryButtonPhraseCode : "X";
            result.AppendLine($"-->Answer: {answer}");

            return result.ToString();
        }
    }
}
