/*
 * Checks how ApplicationVersion parses, pads, compares and falls back to zero, and which fields
 * ApplicationVersionInfo.IsValid requires.
 */
using Evbevan.Applications;
using Xunit;

namespace Evbevan.Tests.Evbevan
{
    public class ApplicationVersionTests
    {
        /// <summary>
        /// ToString pads to five parts, and every part after the first prints with at least two
        /// digits: "3.2024.5" becomes 3.2024.05.00.00.
        /// </summary>
        [Theory]
        [InlineData("3.2024.5", "3.2024.05.00.00")]
        [InlineData("2.2024.05.16.09", "2.2024.05.16.09")]
        public void TryParse_FillsMissingPartsWithZero(string pText, string pExpected)
        {
            Assert.True(ApplicationVersion.TryParse(pText, out ApplicationVersion version));
            Assert.Equal(pExpected, version.ToString());
        }

        /// <summary>
        /// Null, six parts and a negative part are refused; both the out value of TryParse and
        /// Parse fall back to Zero instead of failing.
        /// </summary>
        [Theory]
        [InlineData(null)]
        [InlineData("1.2.3.4.5.6")]
        [InlineData("-1.2")]
        public void TryParse_RefusesOtherTextAndParseGivesZero(string pText)
        {
            Assert.False(ApplicationVersion.TryParse(pText, out ApplicationVersion version));
            Assert.Equal(ApplicationVersion.Zero, version);
            Assert.Equal(ApplicationVersion.Zero, ApplicationVersion.Parse(pText));
        }

        /// <summary>
        /// Parts compare from the left: 16.23 is older than 17.09 because the fourth part differs
        /// first, a one-part "3" beats any 2.x, and 5.17.9 equals 05.17.09 numerically.
        /// </summary>
        [Fact]
        public void Ordering_TheFirstDifferentPartDecides()
        {
            ApplicationVersion older = ApplicationVersion.Parse("2.2024.05.16.23");
            ApplicationVersion newer = ApplicationVersion.Parse("2.2024.05.17.09");

            Assert.True(newer > older);
            Assert.True(older < newer);
            Assert.False(older > newer);
            Assert.True(ApplicationVersion.Parse("3") > newer);
            Assert.True(newer >= ApplicationVersion.Parse("2.2024.5.17.9"));
            Assert.True(newer <= ApplicationVersion.Parse("2.2024.05.17.09"));
            Assert.False(newer < newer);
            Assert.NotEqual(newer, older);
        }

        /// <summary>
        /// Only the first case passes; each other case breaks one rule: a Zero version, a
        /// whitespace serial, a null file name or an empty URL.
        /// </summary>
        [Fact]
        public void ApplicationVersionInfo_IsValidNeedsEveryFieldAndAVersion()
        {
            ApplicationVersion version = ApplicationVersion.Parse("2.2024");

            Assert.True(new ApplicationVersionInfo("PA1", ApplicationVersionPresetType.Stable, version, "a.apk", "http://h/a.apk").IsValid());
            Assert.False(new ApplicationVersionInfo("PA1", ApplicationVersionPresetType.Stable, ApplicationVersion.Zero, "a.apk", "http://h/a.apk").IsValid());
            Assert.False(new ApplicationVersionInfo(" ", ApplicationVersionPresetType.Stable, version, "a.apk", "http://h/a.apk").IsValid());
            Assert.False(new ApplicationVersionInfo("PA1", ApplicationVersionPresetType.Stable, version, null, "http://h/a.apk").IsValid());
            Assert.False(new ApplicationVersionInfo("PA1", ApplicationVersionPresetType.Stable, version, "a.apk", string.Empty).IsValid());
        }
    }
}
