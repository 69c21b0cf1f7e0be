using System.IO;
using Xunit;

namespace UCClients.Tests
{
    /// <summary>The Lync helper's jobs, L1 to L11.</summary>
    public class LyncClientTests
    {
        /// <summary>
        /// A status line holds call state, hold and mute. With no call, the helper reports
        /// FINISHED.
        /// </summary>
        private const string Idle = "FINISHED, OFF_HOLD, MUTE OFF";
        private const string Ringing = "RINGING, OFF_HOLD, MUTE OFF";
        private const string InProgress = "INPROGRESS, OFF_HOLD, MUTE OFF";

        private static HelperRun start(bool lyncRunning = true, bool suppressedUI = false)
        {
            return new HelperRun("LYNCClient.exe", "Lync Client", "lync", LYNCClient.Consts.ReadPipeName, LYNCClient.Consts.WritePipeName,
                lyncRunning, suppressedUI);
        }

        /// <summary>A ringing call, answered.</summary>
        private static HelperRun startInCall()
        {
            HelperRun run = start();
            run.Expect(Idle);
            run.Type("ring");
            run.Expect(Ringing);
            // Type plays the Lync side through the stub's standard input. Send is a command to the
            // helper, as the management application would send it.
            run.Send("pickup");
            run.Expect(InProgress);
            return run;
        }

        [Fact]
        public void L1_WithoutServer_SaysSoAndCloses()
        {
            HelperRun.AssertClosesWithoutServer("LYNCClient.exe", "lync");
        }

        [Fact]
        public void L2_ReportsSignInState_AndScansCallsOnSignIn()
        {
            using (var run = start())
            {
                run.Expect(Idle);
                run.Type("signout");
                run.Expect("Not logged in.");
                // A call rung while signed out is reported once the user signs in, after the idle
                // status.
                run.Type("ring");
                run.Type("signin");
                run.Expect(Idle);
                run.Expect(Ringing);
            }
        }

        [Fact]
        public void L3_WaitsForLync_AndAgainAfterItExits()
        {
            using (var run = start(lyncRunning: false))
            {
                run.Expect("Application not started.");
                run.StartIM();
                run.Expect(Idle);
                run.Type("ring");
                run.Expect(Ringing);
                run.StopIM();
                run.Expect("Application not started.");
                // The stub keeps one client per helper process, so the call rung before is still
                // there when the helper attaches again.
                run.StartIM();
                run.Expect(Idle);
                // A call that is there when the helper attaches is reported too.
                run.Expect(Ringing);
            }
        }

        [Fact]
        public void L4_ReportsEachChange_SkippingRepeats()
        {
            using (var run = start())
            {
                run.Expect(Idle);
                run.Type("ring");
                // The second ring adds a second conversation, yet Seen holds one Ringing: an
                // unchanged status is not reported again.
                run.Type("ring");
                run.Send("pickup");
                run.Expect(InProgress);
                Assert.Equal(new[] { Idle, Ringing, InProgress }, run.Seen);
            }
        }

        [Fact]
        public void L5_PickupRejectHangup()
        {
            using (var run = start())
            {
                run.Expect(Idle);
                run.Type("ring");
                run.Expect(Ringing);
                run.Send("reject");
                run.Expect(Idle);
                run.Type("ring");
                run.Expect(Ringing);
                run.Send("pickup");
                run.Expect(InProgress);
                run.Send("hangup");
                run.Expect(Idle);
            }
        }

        [Fact]
        public void L6_HoldUnhold()
        {
            using (var run = startInCall())
            {
                run.Send("hold");
                run.Expect("INPROGRESS, ON_HOLD");
                run.Send("unhold");
                // Expect returns the whole line. This checks that mute is still off after unhold.
                Assert.Equal(InProgress, run.Expect("INPROGRESS, OFF_HOLD"));
            }
        }

        [Fact]
        public void L7_MuteOnOff()
        {
            using (var run = startInCall())
            {
                run.Send("mute on");
                run.Expect("INPROGRESS, OFF_HOLD, MUTE ON");
                run.Send("mute off");
                run.Expect(InProgress);
            }
        }

        [Fact]
        public void L8_GetStatus_AlwaysAnswers()
        {
            using (var run = start())
            {
                run.Expect(Idle);
                // An answer to get status is sent even when the status has not changed.
                run.Send("get status");
                run.Expect(Idle);
                run.Send("get status");
                run.Expect(Idle);
            }
        }

        [Fact]
        public void L9_ExitsWhenPipesOrWindowClose_WhileLyncIsNotRunning()
        {
            using (var run = start(lyncRunning: false))
            {
                run.Expect("Application not started.");
                run.CloseAndAwaitExit();
            }
            // Its window closed, it closes the pipes and ends as well.
            using (var run = start(lyncRunning: false))
            {
                run.Expect("Application not started.");
                run.CloseWindowAndAwaitExit();
            }
        }

        [Fact]
        public void L10_LogsCommandsAndStatus()
        {
            using (var run = startInCall())
            {
                // The status is logged after it is sent: read the log once the helper has ended.
                run.CloseAndAwaitExit();
                string log = File.ReadAllText(Path.Combine(run.LogFolder, "Lync.log"));
                Assert.Contains("Received a 'pickup' command from Management application.", log);
                Assert.Contains(" " + InProgress, log);
            }
        }

        [Fact]
        public void L11_SuppressedUI_InitializesThenFollowsConversations()
        {
            using (var run = start(suppressedUI: true))
            {
                // With UI suppression the stub starts Uninitialized, and initializing leaves it
                // SignedOut. The first report is therefore not logged in.
                run.Expect("Not logged in.");
                run.Type("signin");
                run.Expect(Idle);
                run.Type("ring");
                run.Expect(Ringing);
            }
        }
    }
}
