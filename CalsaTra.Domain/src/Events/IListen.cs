/*
 * Typed event handler; contravariance lets base-type handlers receive derived events.
 */
using System.Threading.Tasks;

namespace CalsaTra.Domain.Events
{
    public interface IListen<in T> : IListen
    {
        Task Handle(T e);
    }
}
