/*
 * Shows a dialog view model and returns a nullable bool; the view model must be a Screen,
 * equatable to its own type, and IOverrideToString.
 */
using System;
using System.Threading.Tasks;
using Caliburn.Micro;
using CalsaTra.General;

namespace CalsaTra.Dialogs
{
    public interface IDialogs
    {
        Task<bool?> Show<T>(T dialogVm)
            where T : Screen, IEquatable<T>, IOverrideToString;
    }
}
