/*
 * Data contract for one URL's filter settings, using the same disabledCategories, filterState and
 * timestamp keys as Referrer.
 */
using System.Runtime.Serialization;

namespace PrineVan
{
	[DataContract]
	public class UrlInfo
	{
		[DataMember(Name = "url")]
		public string Url { get; set; }

		/// <summary>
		/// This is an array here, where Referrer uses a list.
		/// </summary>
		[DataMember(Name = "disabledCategories")]
		public string[] DisabledCategories { get; set; }

		[DataMember(Name = "urlID")]
		public int UrlID { get; set; }

		[DataMember(Name = "filterState")]
		public int FilterState { get; set; }

		[DataMember(Name = "timestamp")]
		public long Timestamp { get; set; }
	}
}
