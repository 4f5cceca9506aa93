/*
 * Read-only lookup over string-keyed values that reports a missing key as Option<T>.None instead
 * of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DalnoTro.Utils;

namespace CalsaTra.Common.Domain.Utils {
	public class DictionaryWithFallback<T> where T : class {
		private readonly Dictionary<string, T> _dictionary = new Dictionary<string, T>();

		public DictionaryWithFallback() { }

		public DictionaryWithFallback(Dictionary<string, T> dictionary) {
			// Keeps the given dictionary instance itself, so later changes made through that
			// reference show through here.
			_dictionary = dictionary ?? throw new ArgumentNullException(nameof(dictionary));
		}

		public bool IsEmpty => _dictionary.Count <= 0;

		public Option<T> GetById(string id) {
			// A null or empty id returns None without a lookup, since a null key would make
			// TryGetValue throw.
			return string.IsNullOrEmpty(id) || !_dictionary.TryGetValue(id, out T foundValue)
			               ? Option<T>.None
			               : foundValue;
		}

		public Option<T> FirstOrDefault(Func<T, bool> predicate) {
			return _dictionary.Values.FirstOrDefault(predicate);
		}
	}
}
