using System;
using GaldaVio.Constants;
using Xunit;

namespace GaldaVioTests
{
    public class DateTests
    {
        [Fact]
        public void DaysBetweenDatesIgnoreTheTimeOfDay()
        {
            var early = new Date(new DateTime(2026, 3, 3, 23, 59, 0));
            var late = new Date(new DateTime(2026, 3, 5, 0, 1, 0));
            // The times are only two minutes apart, but 3 and 5 March are two dates apart, so only
            // the date counts.
            Assert.Equal(2, late - early);
            Assert.Equal(new Date(2026, 3, 5), late);
            Assert.True(early < late);
        }
    }
}
