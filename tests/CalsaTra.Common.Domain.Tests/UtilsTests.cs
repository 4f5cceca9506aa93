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
        [InlineData(null)]
        [InlineData("")]
        [InlineData("gw3")]
        public void DictionaryWithFallback_MissingIdIsNone(string id)
        {
            Assert.False(_dictionary.GetById(id).HasValue);
        }

        [Fact]
        public void DictionaryWithFallback_FindsByIdAndPredicate()
        {
            Assert.Equal("Vilnius", _dictionary.GetById("gw2").Value);
            Assert.Equal("Frankfurt", _dictionary.FirstOrDefault(v => v.StartsWith("F")).Value);
            Assert.False(_dictionary.FirstOrDefault(v => v == "Oslo").HasValue);
            Assert.True(new DictionaryWithFallback<string>().IsEmpty);
        }

        [Theory]
        [InlineData(null, "None")]
        [InlineData("bob", "***")]
        [InlineData("anna", "****")]
        [InlineData("alice.smith", "*******mith")]
        public void MaskUsername_ShowsAtMostLastFourCharacters(string username, string expected)
        {
            Assert.Equal(expected, UsernameFormatter.MaskUsername(username));
        }
    }
}
