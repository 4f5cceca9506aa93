/*
 * Holds the shared write-and-publish flow for a setting that has an external value type seen by
 * callers and an internal one kept in storage. Overwrite and InitFromRepository both pass the
 * value through TryFixValue, convert it, write it with UpdateInDb and then call
 * ActualizeAndNotify. That method lets the subclass apply the value in ActualizeSetting and
 * publishes a change event. A setting forced locally ignores ordinary writes until a forced write
 * arrives or RemoveForcedLocallyFlag clears the flag.
 */
using System;
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Exceptions;
using DalnoTro.Utils;

namespace CalsaTra.Domain.Settings
{
    public abstract class SettingBase<TExternal, TInternal> : ISettingBase<TExternal>
    {
        protected readonly IEvents Events;

        protected abstract bool IsForcedLocallyCached { get; }

        protected SettingBase(
            IEvents events)
        {
            Events = events;
        }

        protected abstract TInternal ConvertToInternal(TExternal externalValue);
        protected abstract Task<TExternal> ConvertToExternal(TInternal internalValue);
        protected abstract Task<bool> UpdateInDb(TInternal newValue, bool isForcedLocally = false);
        protected abstract Task<TInternal> GetValueFromRepository();
        protected abstract Task<bool> SetPropertyForcedLocally(bool isForcedLocally);

        protected abstract Option<SettingChangedEventBase<TExternal>> CreateChangedEvent(Option<TExternal> value,
            bool isForcedLocally);

        /// <summary>
        /// Remembers the last value handed to ActualizeAndNotify so that removing the forced flag
        /// can publish it again.
        /// </summary>
        Option<TExternal> _lastNotifiedWithValue = Option<TExternal>.None;

        public async Task Overwrite(TExternal newValue, bool isForcedLocally = false)
        {
            // A locally forced setting accepts only forced writes; an ordinary write returns
            // without storing or publishing.
            if (IsForcedLocallyCached && !isForcedLocally)
            {
                return;
            }

            if (TryFixValue(newValue, out var fixedValue))
            {
                newValue = fixedValue;
            }

            // Publishes only when the repository reports a change, and with rethrow true a
            // DomainException from ActualizeSetting reaches the caller.
            if (await UpdateInDb(ConvertToInternal(newValue), isForcedLocally))
            {
                ActualizeAndNotify(newValue, true);
            }
        }

        public async Task RemoveForcedLocallyFlag()
        {
            if (!IsForcedLocallyCached)
            {
                return;
            }

            await SetPropertyForcedLocally(false);

            // Publishes the last value again so listeners see the same value with IsForced now
            // false.
            ActualizeAndNotify(_lastNotifiedWithValue, false);
        }

        /// <summary>
        /// Records the value before anything can throw; with rethrow true a DomainException from
        /// ActualizeSetting stops the method before the change event is published.
        /// </summary>
        protected void ActualizeAndNotify(Option<TExternal> newValue, bool rethrow)
        {
            _lastNotifiedWithValue = newValue;
            // The forced flag is read at this point, so SetPropertyForcedLocally must have run
            // first for the event to show the new flag.
            var eventToPublish = CreateChangedEvent(newValue, IsForcedLocallyCached);

            if (!eventToPublish.HasValue)
            {
                return;
            }

            try
            {
                ActualizeSetting(eventToPublish.Value);
            }
            catch (DomainException ex) when (!rethrow)
            {
                // Only DomainException is caught, and only when rethrow is false; the failure
                // event is published and the change event still follows.
                Events.PublishAndForget(new FailedToActualizeSettingWithoutUserInteractionEvent(this, ex));
            }

            Events.PublishAndForget(eventToPublish.Value);
        }

        protected virtual void ActualizeSetting(SettingChangedEventBase<TExternal> e)
        {
        }

        /// <summary>
        /// By default no value needs fixing; a true return means fixedValue replaces the input.
        /// </summary>
        protected virtual bool TryFixValue(TExternal value, out TExternal fixedValue)
        {
            fixedValue = value;
            return false;
        }

        /// <summary>
        /// Loads the stored value, writes back a fixed value when needed and always publishes the
        /// result without rethrowing, even when nothing changed.
        /// </summary>
        protected async Task InitFromRepository()
        {
            var value = await ConvertToExternal(await GetValueFromRepository());
            if (TryFixValue(value, out var fixedValue))
            {
                await UpdateInDb(ConvertToInternal(value = fixedValue));
            }
            ActualizeAndNotify(value, false);
        }
    }
}
