/*
 * Calls the registration helpers directly, with no session: the syntax check, the look-alike
 * character suggestions and the plate formatter. Each case gives an input and the result the code
 * is expected to return.
 */
using System.Linq;
using Xunit;

namespace GalveTor.Tests.Jobs.Home
{
    // The rules the search rests on: the registration syntax (Constants.VRM_REGEX_STRING via
    // RegistrationHelper), the typo suggestions and the UK plate formatter.
    public class RegistrationRulesTests
    {
        [Theory]
        [InlineData("LM16KTR", true)]   // current
        [InlineData("S482JMD", true)]   // prefix
        [InlineData("ABC123D", true)]   // suffix
        [InlineData("AB1234", true)]    // dateless
        [InlineData("1234AB", true)]
        [InlineData("ABZ1234", true)]   // Northern Ireland
        [InlineData("LM16KT0", false)]  // zero for O
        [InlineData("ABC", false)]
        [InlineData("", false)]
        public void Syntax_MatchesUkFormatsOnly(string reg, bool valid)
        {
            // Only RegistrationHelper.IsValid decides the result, so the empty string and a zero
            // in place of O are both rejected here.
            Assert.Equal(valid, RegistrationHelper.IsValid(reg));
        }

        [Fact]
        public void Suggestions_SwapLookAlikeCharacters_KeepOnlyValidOnes()
        {
            // Swapping look-alike characters in GNO9HBW gives exactly one reading that passes the
            // syntax check: O becomes 0.
            Assert.Equal(new[] { "GN09HBW" }, RegistrationHelper.GetSuggestions("GNO9HBW").Select(s => s.SuggestedReg));
            var many = RegistrationHelper.GetSuggestions("B0B1").Select(s => s.SuggestedReg).ToList();
            Assert.Contains("BOB1", many);
            // The input itself is never offered back, every suggestion must pass IsValid, and an
            // input too short for any format gets an empty list.
            Assert.DoesNotContain("B0B1", many);
            Assert.All(many, r => Assert.True(RegistrationHelper.IsValid(r)));
            Assert.Empty(RegistrationHelper.GetSuggestions("ABC"));
        }

        [Theory]
        [InlineData("LM16KTR", "LM16 KTR")]
        [InlineData("S482JMD", "S482 JMD")]
        [InlineData("ABC123D", "ABC 123D")]
        [InlineData("", "")]
        public void Formatter_SplitsPlatesTheUkWay(string input, string shown)
        {
            // Each layout splits at its own place: LM16KTR becomes LM16 KTR, ABC123D becomes ABC
            // 123D, and empty input stays empty.
            Assert.Equal(shown, Utility.FormatUKNumberPlate(input));
        }
    }
}
