using System;
using System.Linq;
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Boot;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.Exceptions;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Domain.Repository;
using DalnoTro.Utils;

namespace CalsaTra.Domain.Settings
{
    /// <summary>
    /// Setting that is linked to user and is retrieved from repository during login.
    /// </summary>
    /// <typeparam name="TInternal">Type that is stored in database actually</typeparam>
    /// <typeparam name="TExternal">Type that is exposed to user</typeparam>
    public abstract class AppContextSettingBase<TExternal, TInternal> : SettingBase<TExternal, Option<TInternal>>, IInitAsync
        where TInternal : class, new()
    {
        private readonly IAppContextRepository _repository;
        private readonly ILog _log;
        private Option<TExternal> _lastValue;
        protected AppContextSettingBase(IEvents events, IAppContextRepository repository, ILog log) : base(events)
        {
            _repository = repository;
            _log = log;
            // When the store is wiped, the last value seen is converted and written back so the
            // setting survives; nothing is written if no value has been seen yet. The returned
            // task is not awaited.
            _repository.RepositoryDeleted += (_, _) => {
                if (_lastValue.HasValue) {
                    UpdateInDb(ConvertToInternal(_lastValue.Value));
                }
            };
        }

        public bool InitMustBeAwaitedBeforeAppStart => false;
        
        /// <summary>
        /// Init may run without being awaited before the app starts, since
        /// InitMustBeAwaitedBeforeAppStart is false.
        /// </summary>
        public async Task Init()
        {
            try {
                await InitFromRepository();
            }
            catch (DomainOperationCanceledException) {
                _log.Warn("ConvertToExternal was canceled. Suppressing exception to not throw on init");
                return;
            }
        }

        protected override async Task<bool> UpdateInDb(Option<TInternal> newValue, bool isForcedLocally = false)
        {
            // Overwrite replaces the whole stored value, including an empty option.
            await _repository.Overwrite(newValue);
            return true;
        }

        protected override Task<Option<TInternal>> GetValueFromRepository()
        {
            return _repository.Get<TInternal>();
        }
        
        protected override void ActualizeSetting(SettingChangedEventBase<TExternal> e)
        {
            // Can not use e.NewValue in RepositoryDeleted event since we would need conversion to TInternal. Since validation in some cases can be async and could be canceled.
            _lastValue = e.NewValue;
            base.ActualizeSetting(e);
        }
    }

    /// <summary>
    /// Variant where the stored and exposed types are the same, so both conversions pass the value
    /// through unchanged.
    /// </summary>
    public abstract class AppContextSettingBase<T> : AppContextSettingBase<Option<T>, T> where T : class, new()
    {
        protected AppContextSettingBase(IEvents events, IAppContextRepository repository, ILog log) : base(events, repository, log)
        {
        }

        protected override Option<T> ConvertToInternal(Option<T> externalValue)
        {
            return externalValue;
        }

        protected override Task<Option<T>> ConvertToExternal(Option<T> internalValue)
        {
            return Task.FromResult(internalValue);
        }
    }
}
