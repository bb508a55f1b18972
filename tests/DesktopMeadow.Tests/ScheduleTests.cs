/*
 * Checks how the scheduler picks the next mail delivery slot for an hour, and how
 * SchedulePoll.UpdateDuties fires a delivery, moves to the next slot and counts a new day. One
 * test swaps the static delivery hours for hours built around the current one and restores them in
 * finally; the other tests use the real list.
 */
using System;
using Xunit;

namespace DesktopMeadow.Tests;

[Collection("Meadow")]
public class ScheduleTests
{
    [Fact]
    public void NextDeliveryIndexWrapsAfterTheLastHour()
    {
        // With the real hours, 8 maps to index 2, and both 23 and 2 wrap around to index 0.
        Assert.Equal(2, Scheduler.NextMailDeliveryIndexForHour(8));
        Assert.Equal(0, Scheduler.NextMailDeliveryIndexForHour(23));
        Assert.Equal(0, Scheduler.NextMailDeliveryIndexForHour(2));
    }

    [Fact]
    public void DutiesTriggerOnceInADeliveryHourMoveToTheNextSlotAndCountANewDay()
    {
        int[] deliveries = Scheduler.scheduledDeliveries;
        int hour = DateTime.Now.Hour;
        // The current hour becomes the first slot and the rest lie 12 to 17 hours later, so now is
        // a delivery hour and the following slot is index 1.
        Scheduler.scheduledDeliveries = new[] { hour, hour + 12, hour + 13, hour + 14, hour + 15, hour + 16, hour + 17 };
        // Dating the last opening yesterday makes the first update count a new day.
        SaveData.SetVal(SaveData.LastOpenedDate, DateTime.Now.AddDays(-1));
        long days = SaveData.CheckVal<long>(SaveData.UniqueDaysRun);
        try
        {
            var poll = new SchedulePoll { tasksData = new SchedulePoll.Tasks() };

            poll.UpdateDuties();
            // The trigger reads true once and then false, so a delivery hour yields one letter.
            Assert.True(poll.tasksData.LetterDeliveryTrigger());
            Assert.False(poll.tasksData.LetterDeliveryTrigger());
            Assert.Equal(1, poll.tasksData.nextScheduledDeliveryIndex);
            Assert.Equal(days + 1, SaveData.CheckVal<long>(SaveData.UniqueDaysRun));

            // A second update in the same hour neither fires again nor counts another day.
            poll.UpdateDuties();
            Assert.False(poll.tasksData.LetterDeliveryTrigger());
            Assert.Equal(days + 1, SaveData.CheckVal<long>(SaveData.UniqueDaysRun));
        }
        finally
        {
            Scheduler.scheduledDeliveries = deliveries;
        }
    }

    [Fact]
    public void AnHourSleptThroughMovesOnToTheNextSlotAfterNow()
    {
        int next = Scheduler.NextMailDeliveryIndexForHour(DateTime.Now.Hour);
        // Starting five slots past the right one, as after sleeping through some hours, the update
        // moves the index to the next slot after now without firing.
        var poll = new SchedulePoll { tasksData = new SchedulePoll.Tasks { nextScheduledDeliveryIndex = (next + 5) % Scheduler.scheduledDeliveries.Length } };

        poll.UpdateDuties();

        Assert.False(poll.tasksData.LetterDeliveryTrigger());
        Assert.Equal(next, poll.tasksData.nextScheduledDeliveryIndex);
    }
}
