/*
 * Wraps a gateway map keyed by id, offering an emptiness check, lookup by id and search by
 * predicate. Both lookups return Option values, not nulls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DalnoTro.Utils;
using CalsaTra.Domain.Api.Models;

namespace CalsaTra.Domain.Gateways
{
    public class GatewaysDictionary
    {
        private readonly Dictionary<string, Gateway> _dictionary = new Dictionary<string, Gateway>();

        public GatewaysDictionary()
        { }

        /// <summary>
        /// The passed dictionary is kept by reference, not copied, so later changes made by the
        /// caller show through. Null is rejected with ArgumentNullException.
        /// </summary>
        public GatewaysDictionary(Dictionary<string, Gateway> dictionary)
        {
            _dictionary = dictionary ?? throw new ArgumentNullException(nameof(dictionary));
        }

        public bool IsEmpty => _dictionary.Count <= 0;
        public Option<Gateway> GetById(string id)
        {
            // Null or empty ids return None without touching the dictionary, whose TryGetValue
            // would throw on a null key.
            return string.IsNullOrEmpty(id) || !_dictionary.TryGetValue(id, out var gateway) ? Option<Gateway>.None : gateway;
        }

        public Option<Gateway> FirstOrDefault(Func<Gateway, bool> predicate)
        {
            return _dictionary.Values.FirstOrDefault(predicate);
        }
    }
}
