using RapidDict.Model;
using Xunit;

namespace RapidDict.Tests
{
    public class EnglishWordConverterTests
    {
        [Theory]
        [InlineData("apples", "apple")]
        [InlineData("children", "child")]
        [InlineData("boxes", "box")]
        [InlineData("cities", "city")]
        [InlineData("knives", "knife")]
        [InlineData("wolves", "wolf")]
        [InlineData("natives", "native")]
        [InlineData(" apples", "apple")]
        [InlineData("green apples ", "green apples ")]
        [InlineData("analyses", "analysis")]
        [InlineData("news", "news")]
        [InlineData("glass", "glass")]
        [InlineData("Apples", "Apples")]
        [InlineData("green apples", "green apples")]
        public void PluralBecomesSingular(string word, string expected)
        {
            Assert.Equal(expected, new EnglishWordConverter().ToStandardWord(word));
        }
    }
}
