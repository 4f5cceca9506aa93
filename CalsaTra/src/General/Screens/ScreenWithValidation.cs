using System;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Caliburn.Micro;

namespace CalsaTra.General.Screens
{
    /// <summary>
    /// Screen that reports its errors to the view through INotifyDataErrorInfo: at most one
    /// property error at a time, and a main error for the whole screen that may also mark two
    /// properties.
    /// </summary>
    public class ScreenWithValidation : Screen, INotifyDataErrorInfo
    {
        private string _singleErrorPropertyName;
        private string _singleError;
        private bool _isSingleErrorHidden;
        private string _mainError;
        private string[] _mainErrorPropertyNames = Array.Empty<string>();

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        public bool HasErrors => _singleError != null || _mainError != null;

        /// <summary>
        /// A hidden single error is left out, but still counts for HasErrors and HasSingleErrorFor.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            if (_singleError != null && !_isSingleErrorHidden && propertyName == _singleErrorPropertyName)
                return new[] { _singleError };

            return _mainErrorPropertyNames.Contains(propertyName) ? new[] { _mainError } : Array.Empty<string>();
        }

        /// <summary>
        /// The error stays set; its control stops showing it until the next SetSinglePropertyError.
        /// </summary>
        public void HideSingleControlError()
        {
            if (_singleError == null || _isSingleErrorHidden)
                return;

            _isSingleErrorHidden = true;
            OnErrorsChanged(_singleErrorPropertyName);
        }

        /// <summary>
        /// Replaces the single error, also when it belonged to another property.
        /// </summary>
        protected void SetSinglePropertyError(string error, [CallerMemberName] string propertyName = null)
        {
            ClearSinglePropertyError();

            _singleErrorPropertyName = propertyName;
            _singleError = error;
            _isSingleErrorHidden = false;
            OnErrorsChanged(propertyName);
        }

        protected void ClearSinglePropertyError()
        {
            if (_singleError == null)
                return;

            var propertyName = _singleErrorPropertyName;
            _singleErrorPropertyName = null;
            _singleError = null;
            OnErrorsChanged(propertyName);
        }

        protected bool HasSingleErrorFor([CallerMemberName] string propertyName = null) =>
            _singleError != null && _singleErrorPropertyName == propertyName;

        protected void SetMainErrorWithoutProperties(string error) => SetMainError(error);

        protected void SetMainErrorForTwoPropertiesAtOnce(string error, string firstPropertyName, string secondPropertyName) =>
            SetMainError(error, firstPropertyName, secondPropertyName);

        protected void ClearMainError() => SetMainError(null);

        protected void ClearAllErrors()
        {
            ClearSinglePropertyError();
            ClearMainError();
        }

        /// <summary>
        /// Clears the main error only when it marks the calling property; the single error stays.
        /// </summary>
        protected void ClearAssociatedProperties([CallerMemberName] string propertyName = null)
        {
            if (_mainErrorPropertyNames.Contains(propertyName))
                ClearMainError();
        }

        private void SetMainError(string error, params string[] propertyNames)
        {
            var changedPropertyNames = _mainErrorPropertyNames.Union(propertyNames).ToArray();

            _mainErrorPropertyNames = propertyNames;
            _mainError = error;
            foreach (var propertyName in changedPropertyNames)
                OnErrorsChanged(propertyName);
            NotifyOfPropertyChange(nameof(HasErrors));
        }

        private void OnErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
            NotifyOfPropertyChange(nameof(HasErrors));
        }
    }
}
