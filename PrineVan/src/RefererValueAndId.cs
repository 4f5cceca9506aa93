/*
 * Serializable pair of a string and an integer ID, keyed Value and ID.
 */
using System.Runtime.Serialization;

namespace PrineVan
{
	[DataContract]
	public class RefererValueAndId
	{
		[DataMember(Name = "Value")]
		public string Value { get; set; }

		[DataMember(Name = "ID")]
		public int ID { get; set; }
	}
}
