/*
 * Stores and reads the Expiring<T> entry in the app context repository. Subclasses still supply
 * the API call, the change test and the event from ExpiringDataRefresh<T>.
 */
using System.Threading.Tasks;
using DalnoTro.Utils;
using CalsaTra.Common.Domain.DateTime;
using CalsaTra.Common.Domain.Events;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.Api.Models;
using CalsaTra.Domain.Repository;
using CalsaTra.Domain.Timer;

namespace CalsaTra.Domain.Api
{
    public abstract class ExpiringAppContextDataRefresh<T> : ExpiringDataRefresh<T> where T : new()
    {
        private readonly IAppContextRepository _appContextRepository;

        protected ExpiringAppContextDataRefresh(IAppContextRepository appContextRepository, IEvents events, ITimer timer, ILog log, IDateTime dateTime) : base(events, timer, log, dateTime)
        {
            _appContextRepository = appContextRepository;
        }

        /// <summary>
        /// The entry is fetched by its Expiring&lt;T&gt; type, so each T has one slot in this
        /// repository.
        /// </summary>
        protected override Task<Option<Expiring<T>>> GetFromRepository()
        {
            return _appContextRepository.Get<Expiring<T>>();
        }

        protected override void OverwriteInRepository(Option<Expiring<T>> newValue)
        {
            _appContextRepository.Overwrite(newValue);
        }
    }
}
