using System;
using GaldaVio.Base;
using Xunit;

namespace GaldaVioTests
{
    public class TimeResultsProcessingTests
    {
        [Fact]
        public void TimesAreFormattedTruncatedParsedAndRoundedAsTheFormatSays()
        {
            TimeSpan time = new TimeSpan(0, 1, 2, 3, 456);
            // Digits past the format's precision are cut, not rounded: 456 ms gives .45 with FF
            // and .4 with F.
            Assert.Equal("01:02:03.45", TimeFunctions.TimeSpanToTime(time, "HH:MM:SS.FF", false));
            // A leading field wider than two letters holds the whole amount above it: 1h 2m is 62
            // minutes, or 3723 seconds in all.
            Assert.Equal("62:03", TimeFunctions.TimeSpanToTime(time, "MMM:SS", false));
            Assert.Equal("3723.4", TimeFunctions.TimeSpanToTime(time, "SSS.F", false));
            // With the sign flag true, a sign is written for negative and positive times alike.
            Assert.Equal("-00:00:00.400", TimeFunctions.TimeSpanToTime(TimeSpan.FromMilliseconds(-400), "HH:MM:SS.FFF", true));
            Assert.Equal("+00:00:01.000", TimeFunctions.TimeSpanToTime(TimeSpan.FromSeconds(1), "HH:MM:SS.FFF", true));
            // A null time gives an empty string.
            Assert.Equal(string.Empty, TimeFunctions.TimeSpanToTime(null, "HH:MM:SS", false));

            // A fraction is accepted even when the format has none. A minute field of 65 is
            // accepted under MMM.
            Assert.Equal(new TimeSpan(0, 10, 5, 3, 500), TimeFunctions.ParseTimeSpan("10:05:03.5", "HH:MM:SS"));
            Assert.Equal(new TimeSpan(0, 1, 5, 3), TimeFunctions.ParseTimeSpan("65:03", "MMM:SS"));
            // Input that does not fit the format gives null rather than throwing: too few fields,
            // a minute of 61 or plain text.
            Assert.Null(TimeFunctions.ParseTimeSpan("1:02.3", "HH:MM:SS.FFF"));
            Assert.Null(TimeFunctions.ParseTimeSpan("10:61:00", "HH:MM:SS"));
            Assert.Null(TimeFunctions.ParseTimeSpan("ten", "HH:MM:SS"));

            // Flooring drops everything below the format's smallest unit.
            Assert.Equal(new TimeSpan(0, 1, 2, 3, 400), TimeFunctions.FloorToLevelRequired(time, "HH:MM:SS.F"));
            Assert.Equal(new TimeSpan(1, 2, 0), TimeFunctions.FloorToLevelRequired(time, "HH:MM"));
            Assert.Equal(2, TimeFunctions.NumberDecimalPlacesMilliseconds("HH:MM:SS.FF"));

            // Rounding follows SQL Server datetime steps, where milliseconds end in 0, 3 or 7. So
            // 2 rounds to 3, 5 to 7 and 1 to 0.
            Assert.Equal(TimeSpan.FromMilliseconds(500), TimeFunctions.RoundSubsecondsSameAsSqlServer(500f));
            Assert.Equal(TimeSpan.FromMilliseconds(3), TimeFunctions.RoundSubsecondsSameAsSqlServer(2f));
            Assert.Equal(TimeSpan.FromMilliseconds(7), TimeFunctions.RoundSubsecondsSameAsSqlServer(5f));
            Assert.Equal(TimeSpan.Zero, TimeFunctions.RoundSubsecondsSameAsSqlServer(1f));

            // The flag sets where a null time sorts: after every time when false, before every
            // time when true.
            Assert.True(CommonFunctions.CompareTimes(null, TimeSpan.Zero, false) > 0);
            Assert.True(CommonFunctions.CompareTimes(null, TimeSpan.Zero, true) < 0);
        }

        [Fact]
        public void ProcessingResultWithCountCountsEachTypeAndReportsCountsAndErrors()
        {
            ProcessingResultWithCount result = new ProcessingResultWithCount(null, "Import Classes",
                ProcessingResultWithCount.CountType.New, ProcessingResultWithCount.CountType.Update, ProcessingResultWithCount.CountType.Error);
            result.AddProcessed(ProcessingResultWithCount.CountType.New);
            result.AddProcessed(ProcessingResultWithCount.CountType.New);
            result.AddProcessed(ProcessingResultWithCount.CountType.Error);
            // Skipped was not passed in as a type, yet it is still counted and reported last.
            result.AddProcessed(ProcessingResultWithCount.CountType.Skipped);
            // An error tied to a row is prefixed "Row n (key)", here row 4 with key column 1
            // holding "Course A".
            result.AddError("Class name cannot be blank.", new CSV.Row(new[] { "", "Course A" }, 4, new[] { 1 }));
            result.AddError(new InvalidOperationException("Bad course"));

            Assert.True(result.AreErrors);
            // Errors alone do not mark the result failed. Only setting Failed switches the report
            // to "failed."
            Assert.False(result.Failed);
            Assert.Equal(new[] { "Row 4 (Course A): Class name cannot be blank.", "Bad course" }, result.Errors);
            string[] lines = result.Report().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(new[] { "Import Classes completed with errors.", "New: 2", "Update: 0", "Error: 1", "Skipped: 1",
                "The following errors occurred:", "Row 4 (Course A): Class name cannot be blank.", "Bad course" }, lines);

            result.Failed = true;
            Assert.StartsWith("Import Classes failed.", result.Report());
        }

        private class Options : IResultsOptions
        {
        }

        private class Runner : IResultWithTimeBehind<Options>
        {
            public Runner(string name, TimeSpan? time, bool nonCompetitive = false)
            {
                Name = name;
                Time = time;
                NonCompetitive = nonCompetitive;
            }

            public string Name;
            public TimeSpan? Time;
            public bool NonCompetitive;
            public Position Position;
            public TimeBehind TimeBehind;

            public void SetPosition(Position position, Options resultsOptions) { Position = position; }
            public Position GetPosition(Options resultsOptions) { return Position; }
            public bool AreNonCompetitive(Options resultsOptions) { return NonCompetitive; }
            public bool NoResult(Options resultsOptions) { return Time == null; }
            public TimeSpan? GetResultTime(Options resultsOptions) { return Time; }
            public void SetTimeBehind(TimeBehind timeBehind, Options resultsOptions) { TimeBehind = timeBehind; }

            // Time first; compareForEquals leaves out the name tie-break that only fixes the listing order.
            public static int Compare(Runner x, Runner y, Options options, bool compareForEquals)
            {
                int result = CommonFunctions.CompareTimes(x.Time, y.Time, false);
                if (result == 0 && !compareForEquals)
                    result = string.CompareOrdinal(x.Name, y.Name);
                return result;
            }
        }

        [Fact]
        public void PositionsShareTiedPlacesSkipNonCompetitiveAndNoResultAndGiveTimeBehind()
        {
            Runner dnf = new Runner("Dnf", null);
            Runner slow = new Runner("Slow", TimeSpan.FromMinutes(40));
            Runner tiedB = new Runner("TiedB", TimeSpan.FromMinutes(35));
            Runner guest = new Runner("Guest", TimeSpan.FromMinutes(31), true);
            Runner tiedA = new Runner("TiedA", TimeSpan.FromMinutes(35));
            Runner winner = new Runner("Winner", TimeSpan.FromMinutes(32));
            Runner[] results = { dnf, slow, tiedB, guest, tiedA, winner };

            ResultHelperWithTimeBehind<Runner, Options> helper = new ResultHelperWithTimeBehind<Runner, Options>(Runner.Compare, new Options());
            // The array is sorted in place.
            helper.SortAndSetPositionsAndTimeBehind(results);

            // The non-competitive runner sorts first by time but gets "n/c" and no place. The
            // runner without a result goes last with an empty position.
            Assert.Equal(new[] { guest, winner, tiedA, tiedB, slow, dnf }, results);
            Assert.Equal("n/c", guest.Position.ToString());
            Assert.False(guest.Position.GotResult);
            Assert.Equal("1", winner.Position.ToString());
            Assert.Equal("=2", tiedA.Position.ToString());
            Assert.Equal("=2nd", tiedB.Position.ToString(false));
            // After a two-way tie for 2nd the next place is 4. SortIndex is the 1-based row in the
            // sorted list and counts the non-competitive runner.
            Assert.Equal(4, slow.Position.PositionOrdinal);
            Assert.Equal(string.Empty, dnf.Position.ToString());
            // ClassifiedCount counts only competitive runners with a result, so 4 of the 6.
            Assert.Equal(4, winner.Position.ClassifiedCount);
            Assert.Equal(5, slow.Position.SortIndex);

            // Time behind is measured from the winner's 32 minutes, so 35 gives 3 minutes and the
            // non-competitive 31 gives minus 1.
            Assert.Equal(TimeSpan.Zero, winner.TimeBehind.Time(TimeBehindSettings.Exact));
            Assert.Equal(TimeSpan.FromMinutes(3), tiedB.TimeBehind.Time(TimeBehindSettings.Exact));
            Assert.Equal(TimeSpan.FromMinutes(-1), guest.TimeBehind.Time());
            // A runner without a result gets no time behind at all.
            Assert.Null(dnf.TimeBehind);

            // Top 2 keeps everyone placed 1 or =2, plus the non-competitive runner sorted ahead of
            // them. A null count returns the same array.
            Assert.Equal(new[] { guest, winner, tiedA, tiedB }, helper.ReturnTopN(results, 2));
            Assert.Same(results, helper.ReturnTopN(results, null));
        }
    }
}
