using ImeSogouDotNet;
using Xunit;

namespace ImeSogouDotNet.Tests
{
    public class ValidPYTests
    {
        private static string Type(string keys)
        {
            var ime = new ImeSogou();
            var text = "";
            foreach (var key in keys)
            {
                text = ime.validPY(text + key);
            }
            return text;
        }

        [Fact]
        public void TypingLettersSplitsThemIntoSyllables()
        {
            Assert.Equal("ni'hao", Type("nihao"));
            Assert.Equal("zhong'guo", Type("zhongguo"));
        }

        [Fact]
        public void TypedSeparatorIsNotDoubledAndInputStopsAtNineSeparators()
        {
            Assert.Equal("xi'an", Type("xi''an"));
            Assert.Equal("a'a'a'a'a'a'a'a'a'a", Type("aaaaaaaaaaa"));
        }
    }
}
