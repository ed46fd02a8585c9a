/*
 * Drives UpdateService's post-startup check against files in the local update directory. It counts
 * the prompt callbacks posted to a recording SynchronizationContext: a cached pending manifest for
 * a newer version should give one prompt, and an active snooze none.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using Xunit;

namespace AiAssistantLite.Tests
{
    public sealed class UpdateServiceTests
    {
        private static readonly string UpdateDir = TestEnvironment.LocalData("AiAssistantLite", "update");

        [Fact]
        public void BackgroundCheckPostsThePromptForACachedNewerManifestUnlessSnoozed()
        {
            Directory.CreateDirectory(UpdateDir);
            // The last check is recorded as just now, so the prompt has to come from the cached
            // pending-update.json written next.
            File.WriteAllText(Path.Combine(UpdateDir, "last-check.txt"), DateTime.UtcNow.ToString("O"));
            File.WriteAllText(
                Path.Combine(UpdateDir, "pending-update.json"),
                "{\"version\":\"99.0.0\",\"msiUrl\":\"https://aiassistantlite.example/download/setup.msi\",\"sha256\":\"" + new string('a', 64) + "\"}");

            Assert.Equal(1, RunScheduledCheck());

            // A snooze time a week ahead suppresses the prompt. The file is deleted afterwards so
            // that later runs start unsnoozed.
            File.WriteAllText(Path.Combine(UpdateDir, "snooze-until.txt"), DateTime.UtcNow.AddDays(7).ToString("O"));
            Assert.Equal(0, RunScheduledCheck());
            File.Delete(Path.Combine(UpdateDir, "snooze-until.txt"));
        }

        /// <summary>
        /// Scheduling is one-shot per process, so each run starts from a cleared flag; the count
        /// is taken once the check has had time to finish.
        /// </summary>
        private static int RunScheduledCheck()
        {
            // Resets the private static flag by reflection so that ScheduleCheckAfterStartup will
            // schedule again.
            typeof(UpdateService).GetField("_scheduled", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 0);
            RecordingContext context = new RecordingContext();
            UpdateService.ScheduleCheckAfterStartup(TimeSpan.Zero, context);
            // Returns as soon as anything is posted, so the snoozed run is the one that waits the
            // full three seconds.
            SpinWait.SpinUntil(() => context.Posted.Count > 0, TimeSpan.FromSeconds(3));
            return context.Posted.Count;
        }

        private sealed class RecordingContext : SynchronizationContext
        {
            internal readonly List<SendOrPostCallback> Posted = new List<SendOrPostCallback>();

            /// <summary>
            /// Callbacks are recorded and never run. The lock is there because the post may arrive
            /// on a thread other than the test's.
            /// </summary>
            public override void Post(SendOrPostCallback d, object state)
            {
                lock (Posted)
                {
                    Posted.Add(d);
                }
            }
        }
    }
}
