/*
 * Supplies the current time, always in UTC, through IDateTime.
 */
namespace CalsaTra.Common.Domain.DateTime {
	public class CurrentDateTime : IDateTime {
		public System.DateTime Now => System.DateTime.UtcNow;
	}
}
