using System;
using System.Diagnostics.CodeAnalysis;

namespace CalsaTra.ServiceContracts.Update.Models
{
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
