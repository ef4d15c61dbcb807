/*
 * Exercises UptimeService helpers that need no running system. They parse typed clock times, pick
 * the next occurrence of a time, refuse a past restart time, format uptime, and apply a one-week
 * restart threshold.
 */
using VELNENEX.WinWizard.Services;
using Xunit;

public class UptimeServiceTests
{
    [Fact]
    public void TypedTimesParseInEveryOfferedForm()
    {
        Assert.Equal((20, 30), UptimeService.ParseTime("2030"));
        Assert.Equal((20, 30), UptimeService.ParseTime(" 20:30 "));
        Assert.Equal((13, 0), UptimeService.ParseTime("13.00"));
        Assert.Equal((13, 5), UptimeService.ParseTime("13 05"));
        // A lone number is a whole hour. Three digits split into one hour digit and two minute
        // digits, so 930 is 9:30.
        Assert.Equal((8, 0), UptimeService.ParseTime("8"));
        Assert.Equal((9, 30), UptimeService.ParseTime("930"));
        // A trailing separator with no minutes means minute 0.
        Assert.Equal((13, 0), UptimeService.ParseTime("13:"));
        // The refused inputs are: hour past 23, minute past 59, three minute digits, two
        // separators, five digits, letters, empty and null.
        foreach (var bad in new[] { "24:00", "12:60", "12:345", "1:2:3", "12345", "abc", "", null })
            Assert.Null(UptimeService.ParseTime(bad));
    }

    [Fact]
    public void ScheduledTimeIsTodayIfAheadElseTomorrow()
    {
        var now = new DateTime(2026, 12, 1, 14, 30, 0);
        Assert.Equal(new DateTime(2026, 12, 1, 20, 30, 0), UptimeService.NextOccurrence(now, 20, 30));
        Assert.Equal(new DateTime(2026, 12, 2, 13, 0, 0), UptimeService.NextOccurrence(now, 13, 0));
        // A time equal to now counts as passed and moves to the next day.
        Assert.Equal(new DateTime(2026, 12, 2, 14, 30, 0), UptimeService.NextOccurrence(now, 14, 30));
        // A time already behind is refused before shutdown.exe is started.
        Assert.Equal((false, "The selected time has already passed."), UptimeService.ScheduleRestart(now.AddMinutes(-1), now));
    }

    [Fact]
    public void UptimeIsFormattedAndARestartSuggestedAfterAWeek()
    {
        Assert.Equal("< 1 min", UptimeService.Format(TimeSpan.FromSeconds(59)));
        // Below an hour the minutes are not padded, so 90 seconds gives 1m. Once hours appear, the
        // minutes take two digits, as in 3h 05m.
        Assert.Equal("1m", UptimeService.Format(TimeSpan.FromSeconds(90)));
        Assert.Equal("3h 05m", UptimeService.Format(new TimeSpan(3, 5, 0)));
        Assert.Equal("2d 3h 04m", UptimeService.Format(new TimeSpan(2, 3, 4, 0)));
        // Exactly seven days already suggests a restart, while 6.9 days does not.
        Assert.True(UptimeService.NeedsRestart(TimeSpan.FromDays(7)));
        Assert.False(UptimeService.NeedsRestart(TimeSpan.FromDays(6.9)));
    }
}
