using System;
using System.Linq;
using System.Runtime.CompilerServices;

namespace CalsaTra.General.Helpers
{
    /// <summary>
    /// Input rules for a fixed-length code typed into separate boxes (SeparateCharsTextBox), where
    /// EmptyChar stands for an empty box so later characters keep their positions.
    /// </summary>
    public class B2BValidationHelper
    {
        private readonly string _errorText;
        private readonly Func<char, bool> _isAllowedChar;
        private readonly Func<char, char> _convertChar;

        public B2BValidationHelper(int requiredLength, string errorText, Func<char, bool> isAllowedChar)
            : this(requiredLength, errorText, isAllowedChar, c => c)
        {
        }

        public B2BValidationHelper(int requiredLength, string errorText, Func<char, bool> isAllowedChar, Func<char, char> convertChar)
        {
            RequiredLength = requiredLength;
            _errorText = errorText;
            _isAllowedChar = isAllowedChar;
            _convertChar = convertChar;
        }

        /// <summary>
        /// Raised by FixValue when the value held a character that is not allowed.
        /// </summary>
        public event EventHandler<ValidationErrorEventArgs> ValidationErrorOccurred;

        public int RequiredLength { get; }

        public char EmptyChar => ' ';

        /// <summary>
        /// Each character that is not allowed becomes EmptyChar, and ValidationErrorOccurred is
        /// raised once with the error text and the calling property; allowed characters are
        /// converted. With digits only and EmptyChar kept, "1a 4" gives "1  4". Null stays null.
        /// </summary>
        public string FixValue(string value, [CallerMemberName] string propertyName = null)
        {
            if (value == null)
                return null;

            var hasInvalidChar = value.Any(c => c != EmptyChar && !_isAllowedChar(c));
            var fixedValue = new string(value.Select(c => c == EmptyChar || !_isAllowedChar(c) ? EmptyChar : _convertChar(c)).ToArray());

            if (hasInvalidChar)
                ValidationErrorOccurred?.Invoke(this, new ValidationErrorEventArgs(_errorText, propertyName));

            return fixedValue;
        }

        /// <summary>
        /// True only for exactly RequiredLength characters with no empty box among them.
        /// </summary>
        public bool IsRequiredLength(string value) =>
            value != null && value.Length == RequiredLength && !value.Contains(EmptyChar);
    }

    public class ValidationErrorEventArgs : EventArgs
    {
        public ValidationErrorEventArgs(string error, string propertyName)
        {
            Error = error;
            PropertyName = propertyName;
        }

        public string Error { get; }
        public string PropertyName { get; }
    }
}
