using System.IO;
using SkypeClient;
using Xunit;

namespace UCClients.Tests
{
    /// <summary>The Skype helper's jobs, K1 to K10.</summary>
    public class SkypeClientTests
    {
        private const string Idle = "FINISHED, OFF_HOLD, MUTE OFF";
        private const string Ringing = "RINGING, OFF_HOLD, MUTE OFF";
        private const string InProgress = "INPROGRESS, OFF_HOLD, MUTE OFF";

        private static HelperRun start(bool skypeRunning)
        {
            return new HelperRun("SkypeClient.exe", "SkypeClient", "Skype", SkypeClient.Consts.ReadPipeName, SkypeClient.Consts.WritePipeName, skypeRunning);
        }

        /// <summary>Attached: the polling thread's status, then the one sent on attaching.</summary>
        private static HelperRun startAttached()
        {
            HelperRun run = start(true);
            run.Expect(Idle);
            run.Expect(Idle);
            return run;
        }

        /// <summary>A ringing call, answered.</summary>
        private static HelperRun startInCall()
        {
            HelperRun run = startAttached();
            run.Type("ring");
            run.Expect(Ringing);
            run.Send("pickup");
            run.Expect(InProgress);
            return run;
        }

        [Fact]
        public void K1_WithoutServer_SaysSoAndCloses()
        {
            HelperRun.AssertClosesWithoutServer("SkypeClient.exe", "Skype");
        }

        [Fact]
        public void K2_WaitsForSkype_AndForItsLogin()
        {
            using (var run = start(false))
            {
                run.Expect("Application not started.");
                // Logging out before Skype starts makes the first attach fail. The helper then
                // reports not logged in rather than idle.
                run.Type("logout");
                run.StartIM();
                run.Expect("Not logged in.");
                run.Type("login");
                run.Expect(Idle);
            }
        }

        [Fact]
        public void K3_ReportsEachChange_SkippingRepeats()
        {
            using (var run = startInCall())
            {
                run.Type("mute on");
                run.Expect("INPROGRESS, OFF_HOLD, MUTE ON");
                // Remote hold gives no new line in Seen. The end of the call keeps MUTE ON in the
                // last status.
                run.Type("remotehold 1");
                run.Type("end 1");
                run.Expect("FINISHED");
                Assert.Equal(new[] { Idle, Idle, Ringing, InProgress, "INPROGRESS, OFF_HOLD, MUTE ON", "FINISHED, OFF_HOLD, MUTE ON" }, run.Seen);
            }
        }

        [Fact]
        public void K4_PickupRejectHangup()
        {
            using (var run = startAttached())
            {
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
        public void K5_HoldUnhold()
        {
            using (var run = startInCall())
            {
                run.Send("hold");
                run.Expect("INPROGRESS, ON_HOLD, MUTE OFF");
                run.Send("unhold");
                run.Expect(InProgress);
            }
        }

        [Fact]
        public void K6_MuteOnOff()
        {
            using (var run = startAttached())
            {
                run.Send("mute on");
                // Skype mute applies without any call, so the idle status carries MUTE ON.
                run.Expect("FINISHED, OFF_HOLD, MUTE ON");
                run.Send("mute off");
                run.Expect(Idle);
            }
        }

        [Fact]
        public void K7_GetStatusAndCalls()
        {
            using (var run = startAttached())
            {
                run.Type("ring");
                run.Expect(Ringing);
                run.Send("get calls");
                // Only the one ringing call is counted, because finished calls are not active.
                Assert.Equal("CALLS 1", run.Expect("CALLS"));
                run.Send("get status");
                run.Expect(Ringing);
            }
        }

        [Fact]
        public void K8_ExitsWhenPipesOrWindowClose()
        {
            using (var run = start(false))
            {
                run.Expect("Application not started.");
                run.CloseAndAwaitExit();
            }
            // Its window closed, it closes the pipes and ends as well.
            using (var run = start(true))
            {
                run.Expect(Idle);
                run.CloseWindowAndAwaitExit();
            }
        }

        [Fact]
        public void K9_LogsCommandsAndStatus()
        {
            using (var run = startInCall())
            {
                // The status is logged after it is sent: read the log once the helper has ended.
                run.CloseAndAwaitExit();
                string log = File.ReadAllText(Path.Combine(run.LogFolder, "Skype.log"));
                Assert.Contains("Received a 'pickup' command from Management application.", log);
                Assert.Contains(" " + InProgress, log);
            }
        }

        [Fact]
        public void K10_IgnoresCommandsWhileNotAttached()
        {
            using (var run = startAttached())
            {
                run.Type("logout");
                run.Expect("Not logged in.");
                // A command sent while not attached is dropped, and mute is still off after login.
                run.Send("mute on");
                run.Type("login");
                Assert.Equal(Idle, run.Expect("FINISHED"));
            }
        }
    }

    /// <summary>SkypeAgent's public calls, A1 and A2.</summary>
    public class SkypeAgentTests
    {
        [Fact]
        public void A1_ParseResponse_TurnsNotificationsIntoMessages()
        {
            Agent agent = new SkypeAgent();
            // A RINGING status alone gives no message. The incoming call is announced by its
            // CONF_ID line.
            Assert.Equal("", agent.parseResponse("CALL 12 STATUS RINGING"));
            Assert.Equal("CALL IS INCOMING(Conference Call)", agent.parseResponse("CALL 12 CONF_ID 1"));
            Assert.Equal("USER HAS PICKED UP CALL", agent.parseResponse("CALL 12 DURATION 1"));
            // Only the first duration notice reports a pickup; later ticks give nothing.
            Assert.Equal("", agent.parseResponse("CALL 12 DURATION 2"));
            Assert.Equal("USER HAS ENDED THE CALL", agent.parseResponse("CALL 12 STATUS FINISHED"));
            // A CONF_ID of 0 after the call has ended gives no message.
            Assert.Equal("", agent.parseResponse("CALL 12 CONF_ID 0"));
            Assert.Equal("", agent.parseResponse("USER echo123 ONLINESTATUS ONLINE"));
        }

        [Fact]
        public void A2_ParseCommand_FollowsTheCallsState()
        {
            Agent agent = new SkypeAgent();
            // With no call known, answer gives no command.
            Assert.Equal("", agent.parseCommand("answer"));
            agent.parseResponse("CALL 12 STATUS RINGING");
            Assert.Equal("#abc ALTER CALL 12 ANSWER", agent.parseCommand("answer"));
            Assert.Equal("#abc ALTER CALL 12 HANGUP", agent.parseCommand("reject"));
            // While the call only rings, hangup and mute give nothing; reject is the way to end
            // it.
            Assert.Equal("", agent.parseCommand("hangup"));
            Assert.Equal("", agent.parseCommand("mute on"));
            agent.parseResponse("CALL 12 DURATION 1");
            // Once picked up, reject gives nothing and hangup ends the call. The reject before did
            // not clear the call either.
            Assert.Equal("", agent.parseCommand("reject"));
            Assert.Equal("SET MUTE ON", agent.parseCommand("mute on"));
            Assert.Equal("SET MUTE OFF", agent.parseCommand("mute off"));
            Assert.Equal("#abc ALTER CALL 12 HANGUP", agent.parseCommand("hangup"));
        }
    }
}
