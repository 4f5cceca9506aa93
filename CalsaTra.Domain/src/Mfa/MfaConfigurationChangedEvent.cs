/*
 * Event carrying the new MFA configuration list and whether it was fetched online; the list is a
 * public mutable field, not a read-only property.
 */
using System.Collections.Generic;
using CalsaTra.Domain.Api.Models;

namespace CalsaTra.Domain.Mfa
{
    public class MfaConfigurationChangedEvent
    {
        public List<MfaConfigurationItem> MfaConfigurationItems;
        
        public MfaConfigurationChangedEvent(List<MfaConfigurationItem> mfaConfigurationItems, bool isFetchedOnline)
        {
            MfaConfigurationItems = mfaConfigurationItems;
            IsFetchedOnline = isFetchedOnline;
        }

        public bool IsFetchedOnline { get; }
    }
}
