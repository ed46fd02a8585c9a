/*
 * Logs an event, a duration and an exception through StartupDiagnostics, then reads the recent log
 * back and checks how each one is parsed into a record.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Xunit;

namespace AiAssistantLite.Tests
{
    public sealed class StartupDiagnosticsTests
    {
        [Fact]
        public void LoggedEventsAreReadBackAsRecords()
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            // Spaces and slashes are stripped from event names, so this one comes back as
            // "TestsEvent1".
            StartupDiagnostics.LogEvent("Tests Event/1");
            StartupDiagnostics.LogDuration("Tests_Duration", stopwatch);
            StartupDiagnostics.LogException("Tests_Failed", new InvalidOperationException("line\tone\nline two"));

            StartupDiagnostics.StartupDiagnosticRecord[] records = null;
            // Records may not be readable at once, so this polls for up to ten seconds until the
            // three test records appear.
            SpinWait.SpinUntil(
                () => (records = StartupDiagnostics.ReadRecentRecords(200).Where(r => r.EventName.StartsWith("Tests")).ToArray()).Length == 3,
                TimeSpan.FromSeconds(10));

            StartupDiagnostics.StartupDiagnosticRecord logged = records.Single(r => r.EventName == "TestsEvent1");
            Assert.Null(logged.DurationMs);
            Assert.Equal(DateTimeKind.Utc, logged.EventUtc.Value.Kind);
            Assert.Equal(64, logged.LogLineHash.Length);
            Assert.True(records.Single(r => r.EventName == "Tests_Duration").DurationMs >= 0);
            Assert.Equal("InvalidOperationException", records.Single(r => r.EventName == "Tests_Failed").ErrorType);
            Assert.Empty(StartupDiagnostics.ReadRecentRecords(0));
        }
    }
}
