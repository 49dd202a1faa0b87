/*
 * Checks that the DTO conversions tolerate bad server input. An unrecognised preset type or an
 * unparsable version still converts, to Unknown and ApplicationVersion.Zero, and a missing version
 * history becomes an empty list rather than null.
 */
using Evbevan.Applications;
using Evbevan.DTO;
using Xunit;

namespace Evbevan.Tests.Evbevan
{
    public class DtoTests
    {
        /// <summary>
        /// Known names match without regard to case ("beta" gives Beta), while other names and bare
        /// numbers both fall to Unknown.
        /// </summary>
        [Theory]
        [InlineData("beta", ApplicationVersionPresetType.Beta)]
        [InlineData("Nightly", ApplicationVersionPresetType.Unknown)]
        [InlineData("7", ApplicationVersionPresetType.Unknown)]
        public void ApplicationVersionInfoDTO_AnUnknownPresetTypeReadsAsUnknown(string pPresetType, ApplicationVersionPresetType pExpected)
        {
            ApplicationVersionInfo info = new ApplicationVersionInfoDTO { deviceSerial = "PA1", presetType = pPresetType, version = "not a version" }.ToApplicationVersionInfo();

            Assert.Equal(pExpected, info.PresetType);
            Assert.Equal(ApplicationVersion.Zero, info.Version);
            // An info whose version is zero is reported as invalid.
            Assert.False(info.IsValid());
        }

        [Fact]
        public void EvbevanUpdateInfoDTO_NoHistoryReadsAsEmpty()
        {
            Assert.Empty(new EvbevanUpdateInfoDTO { updaterArchiveUrl = "http://h/u.zip" }.ToUpdateInfo().VersionHistory);
        }
    }
}
