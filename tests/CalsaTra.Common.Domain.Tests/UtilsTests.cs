/*
 * Checks a lookup wrapper that answers with an optional value instead of a bare one, and a masker
 * that hides usernames. One shared wrapper instance with two entries backs all the lookup cases.
 */
using System.Collections.Generic;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Common.Domain.Utils;

namespace CalsaTra.Common.Domain.Tests
{
    public class UtilsTests
    {
        private readonly DictionaryWithFallback<string> _dictionary =
            new DictionaryWithFallback<string>(new Dictionary<string, string> { ["gw1"] = "Frankfurt", ["gw2"] = "Vilnius" });

        [Theory]
        [InlineData("gw2", "Vilnius")]
        [InlineData(null, null)]
        [InlineData("gw3", null)]
        public void DictionaryWithFallback_GetByIdFindsOrIsNone(string id, string expected)
        {
            // A null id is expected to give None, the same as an unknown id, rather than throw.
            var found = _dictionary.GetById(id);
            Assert.Equal(expected, found.HasValue ? found.Value : null);
        }

        [Fact]
        public void DictionaryWithFallback_FindsByPredicate()
        {
            Assert.Equal("Frankfurt", _dictionary.FirstOrDefault(v => v.StartsWith("F")).Value);
            Assert.False(_dictionary.FirstOrDefault(v => v == "Oslo").HasValue);
            // A wrapper built with no dictionary reports itself empty.
            Assert.True(new DictionaryWithFallback<string>().IsEmpty);
        }

        [Theory]
        [InlineData(null, "None")]
        [InlineData("anna", "****")]
        [InlineData("alice.smith", "*******mith")]
        public void MaskUsername_ShowsAtMostLastFourCharacters(string username, string expected)
        {
            // The cases show the masking: null gives the text None, the four-letter "anna" is
            // fully starred, and the 11-character "alice.smith" keeps its last four and stars the
            // other seven.
            Assert.Equal(expected, UsernameFormatter.MaskUsername(username));
        }
    }
}
