/*
 * Caliburn.Micro screen behind a message dialog with a title, an optional description, up to two
 * buttons and an optional countdown. The constructor evaluates the text expressions once into
 * display strings, and also keeps their GetTextsPhraseCode values and format parameters for
 * ToString. A button press records a result in TryCloseAsync. CanCloseAsync, run by the base close
 * path, then awaits the callback matching that result, or else the close callback, and allows
 * closing. Equality covers only the displayed texts and two visibility flags.
 */
using System;
using System.Linq.Expressions;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using CalsaTra.General;
using CalsaTra.Resources;

namespace CalsaTra.Dialogs
{
    public class GeneralDialogViewModel : Screen, IOverrideToString, IEquatable<GeneralDialogViewModel>
    {
        private readonly Exception _exception;
        private readonly Func<Task> _primaryButtonAction, _secondaryButtonAction, _closeAction;

        private readonly Func<Task> _descriptionUriAction;

        private readonly string _titlePhraseCode;
        private readonly object[] _titlePhraseParams;
        private readonly string _descriptionPhraseCode;
        private readonly object[] _descriptionPhraseParams;
        private readonly string _primaryButtonPhraseCode, _secondaryButtonPhraseCode;
        private readonly bool _hasSensitiveData;

        /// <summary>
        /// Null means closed without a button (printed as X by ToString), true means primary, false
        /// means secondary; TryCloseAsync sets it before the base close runs.
        /// </summary>
        private bool? _dialogResult;

        public GeneralDialogViewModel(
            Expression<Func<string>> title,
            object[] titleStringFormatParams = null,
            Expression<Func<string>> description = null, object[] descriptionStringFormatParams = null,
            Expression<Func<string>> primaryButtonText = null, Expression<Func<string>> secondaryButtonText = null,
            Func<Task> primaryButtonAction = null, Func<Task> secondaryButtonAction = null,
            Func<Task> closeAction = null,
            Func<Task> descriptionUriAction = null, Exception ex = null,
            bool isCloseButtonHidden = false,
            bool isGetHelpPhraseVisible = false,
            bool hasSensitiveData = false,
            bool isAlternativeButtonLayout = false,
            CountdownViewModel countdownVm = null  // Because of async nature of resizing the window with countdown vm we need to have it count down no matter if we have viewform or [inview] control
        )
        {
            // Missing format parameters become an empty array, so ToString's string.Join prints an
            // empty list.
            _titlePhraseParams = titleStringFormatParams ?? Array.Empty<object>();
            MessageTitle = title.CompileWithParams(_titlePhraseParams);
            _descriptionPhraseParams = descriptionStringFormatParams ?? Array.Empty<object>();
            Description = description == null ? null : description.CompileWithParams(_descriptionPhraseParams);
            // Button texts are left null when no expression is given; GetHashCode treats a null
            // text as 0.
            if (primaryButtonText != null) PrimaryButtonText = primaryButtonText.Compile()();
            if (secondaryButtonText != null) SecondaryButtonText = secondaryButtonText.Compile()();
            _primaryButtonAction = primaryButtonAction;
            _secondaryButtonAction = secondaryButtonAction;
            _closeAction = closeAction;
            _descriptionUriAction = descriptionUriAction;
            _exception = ex;
            IsCloseButtonHidden = isCloseButtonHidden;
            IsGetHelpPhraseVisible = isGetHelpPhraseVisible;
            IsAlternativeButtonLayout = isAlternativeButtonLayout;

            // The countdown goes into exactly one of the two properties, depending on the layout,
            // and the other stays null.
            if (isAlternativeButtonLayout)
            {
                AlternativeCountdownVm = countdownVm;
            }
            else
            {
                CountdownVm = countdownVm;
            }

            // ConductWith makes the countdown activate and deactivate along with this screen,
            // whichever property holds it.
            countdownVm?.ConductWith(this);

            _titlePhraseCode = title.GetTextsPhraseCode();
            // description may be null here; ToString leaves out the description line when this
            // code is null or empty.
            _descriptionPhraseCode = description.GetTextsPhraseCode();
            _primaryButtonPhraseCode = primaryButtonText.GetTextsPhraseCode();
            _secondaryButtonPhraseCode = secondaryButtonText.GetTextsPhraseCode();
            _hasSensitiveData = hasSensitiveData;
        }

        public CountdownViewModel CountdownVm { get; }
        
        public CountdownViewModel AlternativeCountdownVm { get; } 

        public string MessageTitle { get; }
        public string Description { get; }
        public string PrimaryButtonText { get; }
        public string SecondaryButtonText { get; }
        public bool IsCloseButtonHidden { get; }
        public bool IsGetHelpPhraseVisible { get; }
        public bool IsAlternativeButtonLayout { get; }

        public bool IsDescriptionUriActionSet => _descriptionUriAction != null;
        
        public Task PrimaryAction()
        {
            return TryCloseAsync(true);
        }

        public Task SecondaryAction()
        {
            return TryCloseAsync(false);
        }

        public Task DescriptionUriAction() => _descriptionUriAction();

        public override async Task TryCloseAsync(bool? dialogResult = null)
        {
            // Stored before yielding, so CanCloseAsync, which reads it to pick a callback, sees
            // which button was pressed.
            _dialogResult = dialogResult;
            await Task.Yield(); // bubble up parallel CanCloseAsync call first
            await base.TryCloseAsync(dialogResult);
        }
        
        public override async Task<bool> CanCloseAsync(CancellationToken cancellationToken = default)
        {
            // If the base refuses, no callback runs.
            if (!await base.CanCloseAsync(cancellationToken))
                return false;
            
            // Example: secondary pressed with no secondary action gives _dialogResult false, so
            // the first two branches fail and the close action runs if one is set; a close with a
            // null result also reaches the close action.
            if (_dialogResult == true && _primaryButtonAction != null)
            {
                await _primaryButtonAction();
            }
            else if (_dialogResult == false && _secondaryButtonAction != null)
            {
                await _secondaryButtonAction();
            }
            else if (_closeAction != null)
            {
                await _closeAction();
            }

            // Closing is allowed once the chosen callback finishes; an exception from a callback
            // propagates instead.
            return true;
        }

        public override int GetHashCode()
        {
            // XOR of the same members that Equals compares, so equal dialogs hash alike; actions,
            // countdown, layout and exception are ignored.
            return MessageTitle.GetHashCode()
                   ^ (Description?.GetHashCode() ?? 0)
                   ^ (PrimaryButtonText?.GetHashCode() ?? 0)
                   ^ (SecondaryButtonText?.GetHashCode() ?? 0)
                   ^ IsCloseButtonHidden.GetHashCode()
                   ^ IsGetHelpPhraseVisible.GetHashCode();
        }

        public bool Equals(GeneralDialogViewModel other)
        {
            // Two dialogs with the same texts and flags are equal even when their actions,
            // exception or countdown differ.
            return other.MessageTitle == MessageTitle
                   && other.Description == Description
                   && other.PrimaryButtonText == PrimaryButtonText
                   && other.SecondaryButtonText == SecondaryButtonText
                   && other.IsCloseButtonHidden == IsCloseButtonHidden
                   && other.IsGetHelpPhraseVisible == IsGetHelpPhraseVisible;
        }

        public override bool Equals(object obj)
        {
            return obj is GeneralDialogViewModel other
                   && Equals(other);
        }

        public override string ToString()
        {
            var result = new StringBuilder();
            // With sensitive data the parameters print as *** but the phrase code still shows.
            result.AppendLine($"Title: {_titlePhraseCode}({(_hasSensitiveData ? "***" : string.Join(", ", _titlePhraseParams))})");
            if (!string.IsNullOrEmpty(_descriptionPhraseCode))
            {
                result.AppendLine($"-->Description: {_descriptionPhraseCode}({(_hasSensitiveData ? "***" : string.Join(", ", _descriptionPhraseParams))})");
            }

            // Example: a primary press prints the primary button's phrase code, and a close with
            // no button prints X.
            var answer = _dialogResult == null ? "X" : (_dialogResult.Value ? _primaryButtonPhraseCode : _secondaryButtonPhraseCode);
            result.AppendLine($"-->Answer: {answer}");

            if (_exception != null)
            {
                result.AppendLine(_exception.ToString());
            }

            if (CountdownVm != null || AlternativeCountdownVm != null)
            {
                // The constructor fills at most one of the two, so this prints whichever exists.
                result.AppendLine($"-->Countdown: {CountdownVm ?? AlternativeCountdownVm}");
            }

            return result.ToString();
        }

    }
}
