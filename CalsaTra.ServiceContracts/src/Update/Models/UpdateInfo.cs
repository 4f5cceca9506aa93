using System;
using System.Diagnostics.CodeAnalysis;

namespace CalsaTra.ServiceContracts.Update.Models
{
    /// <summary>
    /// The title of an available update and how soon it will be forced, if it is.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class UpdateInfo
    {
        public string Title { get; set; }
        /// <summary>
        /// Null when the update is not forced.
        /// </summary>
        public TimeSpan? WillBeForcedIn { get; set; }
    }
}
