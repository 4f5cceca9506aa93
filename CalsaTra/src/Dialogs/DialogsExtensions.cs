/*
 * Shortcut methods on IDialogs that build a GeneralDialogViewModel for an error and show it,
 * returning the task from Show. The two ShowErrorDefaultDescription overloads format
 * Texts.DialogErrorDescriptionTemplate with either an exception's message or a given text, and
 * turn on the get-help phrase. ShowError passes a caller-supplied description and its parameters
 * through unchanged. All three fall back to Texts.DialogsDefaultButtonText for the single button
 * and pass hasSensitiveData on.
 */
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using CalsaTra.Resources;

namespace CalsaTra.Dialogs
{
    public static class DialogsExtensions
    {
        public static Task ShowErrorDefaultDescription(this IDialogs dialogs, Expression<Func<string>> title, object[] titleStringFormatParams = null, Exception ex = null, bool hasSensitiveData = false)
        {
            // With ex null the dialog has no description, since both the template and its
            // parameters become null; otherwise the template gets ex.Message as its one parameter,
            // and the exception is handed on so the dialog's ToString includes it.
            return dialogs.Show<GeneralDialogViewModel>(
                new GeneralDialogViewModel(
                    title, titleStringFormatParams,
                    ex == null ? null : () => Texts.DialogErrorDescriptionTemplate, ex == null ? null : new object[] {ex.Message},
                    () => Texts.DialogsDefaultButtonText,
                    ex: ex, isGetHelpPhraseVisible: true, hasSensitiveData: hasSensitiveData));
        }

        public static Task ShowErrorDefaultDescription(this IDialogs dialogs, Expression<Func<string>> title, object[] titleStringFormatParams = null, string errorDescription = null, bool hasSensitiveData = false)
        {
            // Same as the exception overload, but ex is always null, so only the given text shows
            // and no exception details reach the dialog's ToString.
            return dialogs.Show<GeneralDialogViewModel>(
                new GeneralDialogViewModel(
                    title, titleStringFormatParams,
                    errorDescription == null ? null : () => Texts.DialogErrorDescriptionTemplate, errorDescription == null ? null : new object[] {errorDescription},
                    () => Texts.DialogsDefaultButtonText,
                    ex: null, isGetHelpPhraseVisible: true, hasSensitiveData: hasSensitiveData));
        }

        public static Task ShowError(this IDialogs dialogs, Expression<Func<string>> title, object[] titleStringFormatParams = null, Expression<Func<string>> description = null, object[] descriptionStringFormatParams = null, Expression<Func<string>> buttonText = null, bool hasSensitiveData = false, bool isAlternativeButtonLayout = false)
        {
            // The get-help phrase stays off here because the constructor's default is false; the
            // layout flag also decides which countdown property a countdown would go into, though
            // none is passed.
            return dialogs.Show<GeneralDialogViewModel>(
                new GeneralDialogViewModel(
                    title,
                    titleStringFormatParams,
                    description,
                    descriptionStringFormatParams,
                    buttonText ?? (() => Texts.DialogsDefaultButtonText),
                    ex: null,
                    hasSensitiveData: hasSensitiveData,
                    isAlternativeButtonLayout: isAlternativeButtonLayout));
        }
    }
}
