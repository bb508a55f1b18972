/*
 * Decides when birds bring mail. Scheduler holds the fixed delivery hours and maps a clock hour to
 * the next slot. SchedulePoll runs UpdateDuties at start and then every 30 seconds on a timer
 * thread. Each run raises a one-shot letter flag when the hour matches the expected slot, and
 * counts distinct days in SaveData. Progression picks a random bird travel time whose range
 * narrows as the days-run count grows. Init needs SaveData.instance to exist already.
 */
using System;
using MonoGame.Extended;
using Newtonsoft.Json;

namespace DesktopMeadow
{
    static class Scheduler
    {
        //how many seconds between each data update
        public const int dutiesThreadUpdateInterval = 30;


        //====    Birds    ====
        public const float firstTimeToBird = 24f;



        //mail
        public static int[] scheduledDeliveries;

        public static string scheduledDeliveriesText;
        static Scheduler()
        {
            scheduledDeliveriesText = "=~=BIRD DELIVERY SCHEDULE=~=\n" +
                "Birds start their day delivering mail with the morning rounds at 7am and 10am, and 1pm.\n" +
                "Then they take a break, coming back with evening deliveries at at 5pm, 8pm,  and 10pm, with one last EARLY delivery at 3am for the real night owls. ";

            // The hours must stay ascending, because the lookup walks neighbouring pairs and
            // treats the last and first entries as the wrap across midnight.
            scheduledDeliveries = new int[] { 3, 7, 10, 13, 17, 20, 22 };
        }
        /// <summary>
        /// Returns the index of the first slot after the given hour, so a call during a delivery
        /// hour points to the following slot. For example, hour 8 gives index 2 (10am), and hour 23
        /// gives index 0 (3am).
        /// </summary>
        public static int NextMailDeliveryIndexForHour(int curHour)
        {
            if (curHour >= scheduledDeliveries[scheduledDeliveries.Length - 1]) //LAST OR MORE
            {
                if (curHour < scheduledDeliveries[0] + 24)
                {
                    return 0;
                }
            }
            if (curHour < scheduledDeliveries[0])
            {
                return 0;
            }
            for (int i = 0; i < scheduledDeliveries.Length - 1; i++)
            {
                if (curHour >= scheduledDeliveries[i]
                    && curHour < scheduledDeliveries[i + 1])
                {
                    return i + 1;
                }
            }
            // For hours 0 to 23 an earlier branch always returns; only values of 27 or more get
            // here.
            return -1;
        }
    }


    static class Progression
    {

        static int[] minTimeToBirdProgression = new int[]
        {
            20,
            10,
            5,
            5,
            2,
            2,
        };
        static int[] maxTimeToBirdProgression = new int[]
        {
            180,
            120,
            90,
            60,
            40,
            25,
        };

        static FastRandom random = new FastRandom();
        public static float GetNextTimeToBird(int daysRunning)
        {
            //how long will it take the next bird to goto the next letter?
            int timeMin = minTimeToBirdProgression[Math.Min(minTimeToBirdProgression.Length - 1, daysRunning)];
            // daysRunning is clamped to the last entry, so from day 5 on the range stays the same.
            // For example, day 2 gives 5 to 90. A negative count indexes out of range.
            int timeMax = maxTimeToBirdProgression[Math.Min(maxTimeToBirdProgression.Length - 1, daysRunning)];

            return random.NextSingle(timeMin, timeMax);
        }
    }



    class SchedulePoll
    {
        public class Tasks
        {
            public bool shouldDeliverNewLetter;
            public int nextScheduledDeliveryIndex;
            /// <summary>
            /// Reads and clears the flag in one call, so each delivery is handed out once.
            /// </summary>
            public bool LetterDeliveryTrigger()
            {
                bool val = shouldDeliverNewLetter;
                shouldDeliverNewLetter = false;
                return val;
            }
        }
        public Tasks tasksData;



        System.Threading.Timer updateTaskThreadTimer;
        public void Init()
        {
            tasksData = new Tasks();
            // Starts from the slot after the current hour, so launching during a delivery hour
            // does not deliver for that hour.
            tasksData.nextScheduledDeliveryIndex = Scheduler.NextMailDeliveryIndexForHour(DateTime.Now.Hour);
            UpdateDuties();

            // With a zero due time the timer also runs UpdateDuties at once on a thread-pool
            // thread.
            updateTaskThreadTimer = new System.Threading.Timer(x =>
            {
                UpdateDuties();
            }, null, TimeSpan.Zero, TimeSpan.FromSeconds(Scheduler.dutiesThreadUpdateInterval));

            //this way I can check the main thread better in the process monitor
            System.Threading.Thread.CurrentThread.Name = "Main";
        }

        //thread
        public void UpdateDuties()
        {
            System.Threading.Monitor.Enter(tasksData);


            //delivery times
            DateTime dateTime = DateTime.Now;
            // A delivery fires when the current hour equals the expected hour, then the index
            // moves to the next slot. An hour missed entirely, for example while the computer
            // slept, is not caught up: the index moves on to the next slot after the current hour.
            if (dateTime.Hour == Scheduler.scheduledDeliveries[tasksData.nextScheduledDeliveryIndex])
            {
                tasksData.shouldDeliverNewLetter = true;
                // At 22 the index reaches 7 and wraps to 0. The next tick, still in that hour,
                // takes the else branch and recomputes the same slot.
                tasksData.nextScheduledDeliveryIndex++;
                if (tasksData.nextScheduledDeliveryIndex >= Scheduler.scheduledDeliveries.Length)
                {
                    tasksData.nextScheduledDeliveryIndex = 0;
                }
            }
            else
            {
                tasksData.nextScheduledDeliveryIndex = Scheduler.NextMailDeliveryIndexForHour(dateTime.Hour);
            }

            //add to daily statistic: days increment
            if (SaveData.instance.Check<DateTime>(SaveData.LastOpenedDate).Date != dateTime.Date)
            {
                // Only the date part is compared, so the days counter rises once per calendar day
                // on which the program runs.
                SaveData.instance.Set<DateTime>(SaveData.LastOpenedDate, dateTime);
                SaveData.SetVal<Int64>(SaveData.UniqueDaysRun, SaveData.CheckVal<Int64>(SaveData.UniqueDaysRun) + 1);
            }
            SaveData.instance.WriteDataToFile();

            System.Threading.Monitor.Exit(tasksData);
        }
    }
}
