/*
 * Masks a username for logs by keeping only its last four characters, so "alexander" becomes
 * "*****nder". Four or fewer characters become all asterisks, and null becomes "None".
 */
namespace CalsaTra.Common.Domain.Log {
	public static class UsernameFormatter {
		public static string MaskUsername(string username) {
			if (username == null)
				return "None";

			if (username.Length <= 4)
				return new string('*', username.Length);

			string maskedPart = new string('*', username.Length - 4);
			string visiblePart = username.Substring(username.Length - 4);

			return maskedPart + visiblePart;
		}
	}
}
