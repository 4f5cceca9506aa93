/*
 * Data contract for one referer's filter record: its ID, disabled categories, filter state,
 * allowed and blocked counts and a timestamp.
 */
using System.Collections.Generic;

using System.Runtime.Serialization;

namespace PrineVan
{
	[DataContract]
	public class Referrer
	{
		/// <summary>
		/// The wire key is spelled referer, unlike the class name, and serializers match this exact
		/// string.
		/// </summary>
		[DataMember(Name = "referer")]
		public string Referer { get; set; }

		[DataMember(Name = "disabledCategories")]
		public List<string> DisabledCategories { get; set; }

		[DataMember(Name = "refererID")]
		public int RefererID { get; set; }

		[DataMember(Name = "filterState")]
		public int FilterState { get; set; }

		[DataMember(Name = "allowedCount")]
		public int AllowedCount { get; set; }

		[DataMember(Name = "blockedCount")]
		public int BlockedCount { get; set; }

		[DataMember(Name = "timestamp")]
		public long Timestamp { get; set; }
	}
}
