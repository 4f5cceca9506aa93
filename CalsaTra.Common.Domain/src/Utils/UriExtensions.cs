/*
 * Checks that a URI is an absolute http or https address whose host contains a dot that is not its
 * last character.
 */
using System;

namespace CalsaTra.Common.Domain.Utils {
	public static class UriExtensions {
		public static bool IsWebUriWithDottedHost(this Uri uri) {
			return uri != null && uri.IsAbsoluteUri
				&& (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
				&& ConsistsOfDotDelimitedPartsAndSecondIsNotEmpty(uri.Host);
		}

		private static bool ConsistsOfDotDelimitedPartsAndSecondIsNotEmpty(string s) {
			int firstDot = s.IndexOf('.');
			// Only the first dot is checked: "example.com" passes, while "localhost" and
			// "example." fail.
			return firstDot > -1 && firstDot < s.Length - 1;
		}
	}
}
