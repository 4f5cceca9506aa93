/*
 * Two download actions with fixed numbers for stored or serialized values.
 */
namespace PrineVan
{
	public enum DownloadAction
	{
		DoNothing = 0,
		Scan = 1
	}
}
