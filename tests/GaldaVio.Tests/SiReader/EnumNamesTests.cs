using System;
using System.Linq;
using GaldaVio.Base;
using Xunit;

namespace GaldaVioTests
{
    /// <summary>
    /// What the screens, exports and messages show for 012's enums (FormatEnumName of ToString):
    /// each value's own name, although the callers' other names share its value. It fails when a
    /// name is added to one of these enums in a place that makes the runtime give another name.
    /// </summary>
    public class EnumNamesTests
    {
        [Fact]
        public void ModesStatusesSpeedsRadiosAndCardTypesShowTheirOwnNames()
        {
            foreach (StationMode mode in StationModeConstants.StandardOrder)
                Assert.Equal(StationModeConstants.GetStationModeName(mode), mode.ToString());
            Assert.Equal("ReadSiCards", StationMode.Readout.ToString());
            Assert.Equal("Unknown", StationMode.Unknown.ToString());

            foreach (PunchDataStatus status in new[] { PunchDataStatus.Electronic, PunchDataStatus.Deleted, PunchDataStatus.Manual })
                Assert.Equal(PunchDataHelper.StatusName(status), status.ToString());
            Assert.Equal("Temp", PunchDataStatus.Temp.ToString());

            Assert.Equal("Serial", HardwareReader.BaudRate.LowSpeed.ToString());
            Assert.Equal("USB", HardwareReader.BaudRate.HighSpeed.ToString());
            Assert.Equal("None", BackChannelRadio.Off.ToString());
            Assert.Equal("BS11", StationType.BS7_P.ToString());

            Assert.Equal("Card5", CardType.UL.ToString());
            Assert.Equal("Siac", CardType.SIAC.ToString());
            Assert.Equal("Card6", CardType.Card6.ToString());
        }
    }
}
