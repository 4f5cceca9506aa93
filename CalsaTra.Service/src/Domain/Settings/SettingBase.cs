/*
 * Base for a stored setting of type T. Init reads the stored value, uses the subclass default in
 * its place, and raises SettingChanged once with the result. Overwrite stores a replacement and
 * then raises the same event. Subscribers must attach before Init runs, or they miss the initial
 * value.
 */
using System;
using System.Threading.Tasks;
using CalsaTra.Common.Domain.Boot;
using CalsaTra.Service.Domain.Repository;
using DalnoTro.Utils;

namespace CalsaTra.Service.Domain.Settings
{
    public abstract class SettingBase<T> : IInitAsync
        where T : class
    {
        private readonly IRepositoryWithDefaultKey _repositoryWithDefaultKey;

        protected SettingBase(IRepositoryWithDefaultKey repositoryWithDefaultKey)
        {
            _repositoryWithDefaultKey = repositoryWithDefaultKey;
        }

        public event EventHandler<T> SettingChanged;

        public bool InitMustBeAwaitedBeforeAppStart => true;

        public async Task Init()
        {
            // Default() is built on every Init call, even when a stored value exists, because it
            // is passed as an argument.
            var setting = (await _repositoryWithDefaultKey.Get<T>())
                .IfNull(Default());

            SettingChanged?.Invoke(this, setting);
        }

        protected Task Overwrite(T newValue)
        {
            return SyncTask.Run(() =>
            {
                _repositoryWithDefaultKey.Overwrite((Option<T>)newValue);
                SettingChanged?.Invoke(this, newValue);
            });
        }

        protected abstract T Default();
    }
}
