/*
 * Abstraction exposing the current time as a single Now property.
 */
namespace CalsaTra.Common.Domain.DateTime {
	public interface IDateTime {
		System.DateTime Now { get; }
	}
}
