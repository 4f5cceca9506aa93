namespace CalsaTra.Common.Domain.Boot
{
	/// <summary>
	/// Resolved once at start, so the subscriptions made in its constructor are in place.
	/// </summary>
	public interface INeedToBeResolved {
	}
}
