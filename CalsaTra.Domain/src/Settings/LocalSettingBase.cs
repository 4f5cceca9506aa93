/*
 * Base for settings that live only in the user settings repository and load their value once that
 * repository is ready. On UserRepositoryReadyEvent, Handle runs the inherited repository
 * initialisation and logs a cancellation instead of letting it escape the event handler. The
 * single-type variant uses the same type inside and outside, so conversions pass values through
 * unchanged.
 */
#nullable enable
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.Exceptions;
using CalsaTra.Domain.Repository;
using CalsaTra.Domain.User.Events;
using DalnoTro.Utils;

namespace CalsaTra.Domain.Settings
{
    public abstract class LocalSettingBase<TExternal, TInternal> : UserSettingBase<TExternal, TInternal>, IListen<UserRepositoryReadyEvent>
    {
        private readonly ILog _log;

        protected LocalSettingBase(IEvents events, IUserSettingsAndCacheRepository repository, ILog log) : base(events, repository)
        {
            _log = log;
        }

        public virtual async Task Handle(UserRepositoryReadyEvent a)
        {
            // The initialisation is awaited, so a cancellation inside it is caught here as well.
            try
            {
                await InitFromRepository();
            }
            catch (DomainOperationCanceledException)
            {
                _log.Warn("ConvertToExternal was canceled. Suppressing exception to not throw from event");
            }
        }
    }
    
    public abstract class LocalSettingBase<T> : LocalSettingBase<T, T>
    {
        protected LocalSettingBase(IEvents events, IUserSettingsAndCacheRepository repository, ILog log) : base(events, repository, log)
        {
        }
        
        protected sealed override T ConvertToInternal(T externalValue) => externalValue;
        protected sealed override Task<T> ConvertToExternal(T internalValue) => Task.FromResult(internalValue);
    }
}
