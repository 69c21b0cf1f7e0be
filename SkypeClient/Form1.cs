/*
 * Connects the CTI application's pipe channel to the Skype COM API. On load it opens the channel,
 * starts the pipe read thread and subscribes to Skype events. A background poller then waits until
 * Skype is running and attachable, and reports "Application not started." or "Not logged in." on
 * the way. Commands from the pipe are passed to the UI thread with Invoke, and runCommand
 * dispatches them to call-control methods that walk Skype's ActiveCalls. Call, mute and attachment
 * events rebuild a "STATE, HOLD, MUTE" status string and send it. _strPrevStatus is shared by the
 * poller and the UI thread to suppress repeats.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.Threading;
using SKYPE4COMLib;

namespace SkypeClient
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Owns both pipe clients. Because it is a field initializer, it exists before Form1_Load
        /// opens the channel.
        /// </summary>
        private Communicator _communicator = new Communicator();
        /// <summary>
        /// Holds the last status string written to the pipe. CheckIMThread and
        /// sendCurrentStatus(true) compare against it to skip a repeat. It is written from both the
        /// poll thread and the UI thread.
        /// </summary>
        private String _strPrevStatus = "";
        private Agent _agent;

        /// <summary>
        /// Created in Form1_Load. Every call-control method and sendCurrentStatus read its
        /// ActiveCalls and AttachmentStatus.
        /// </summary>
        private Skype _skype;
        /// Fires once after a mute notification; kept here so it is not collected before it fires.
        private System.Threading.Timer _muteTimer;

        public Form1()
        {
            InitializeComponent();
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            // Without a channel to the CTI application there is nothing to report to, so the helper
            // closes at once.
            if (!_communicator.createChannel())
            {
                MessageBox.Show("Please start server program first.");
                Close();
                return;
            }
            // The handlers are attached before startReadThread because the read thread drops any
            // line that arrives while OnReceivedCommandFromServer has no subscriber.
            _communicator.OnReceivedCommandFromServer += new Communicator.ReceivedCommandFromServer(onReceiveCommandFromServer);
            _communicator.OnServerDisconnected += new Communicator.ServerDisconnected(onServerDisconnected);
            _communicator.startReadThread();

            // The casts reach the COM event interface. The four handlers cover attachment changes,
            // call status, mute changes and command replies.
            _skype = new Skype();
            ((_ISkypeEvents_Event)_skype).AttachmentStatus += new _ISkypeEvents_AttachmentStatusEventHandler(Skype_AttachmentStatus);
            ((_ISkypeEvents_Event)_skype).CallStatus += new _ISkypeEvents_CallStatusEventHandler(skype_CallStatus);
            ((_ISkypeEvents_Event)_skype).Mute += new _ISkypeEvents_MuteEventHandler(skype_MuteChanged);
            ((_ISkypeEvents_Event)_skype).Reply += new _ISkypeEvents_ReplyEventHandler(skype_Command);

            // The first poller starts here. It ends once Skype is found attachable, or when the
            // pipes close.
            startCheckIMThread();
        }

        /// <summary>
        /// Only two attachment states are acted on. Unavailable starts a new poller. Success sends
        /// the full status with duplicate checking off, so the server gets the current state after
        /// every attach even if the text is unchanged.
        /// </summary>
        private void Skype_AttachmentStatus(TAttachmentStatus status)
        {
            // Skype is not available: wait until it can be attached
            if (TAttachmentStatus.apiAttachNotAvailable == status)
            {
                startCheckIMThread();
            }
            else if (TAttachmentStatus.apiAttachSuccess == status)
            {
                sendCurrentStatus(false);
            }
        }

        /// <summary>
        /// Each call starts a separate thread. The thread is a foreground thread, so it keeps the
        /// process alive until it leaves its loop.
        /// </summary>
        private void startCheckIMThread()
        {
            // Check every 3 seconds if IM is running
            Thread checkIMThread = new Thread(new ParameterizedThreadStart(this.CheckIMThread));
            checkIMThread.Start();
        }
        /// <summary>
        /// Loops until the pipes close or Skype is attachable. Each pass that finds Skype missing
        /// or not logged in sleeps 3000 ms and starts again from the pipe check.
        /// </summary>
        private void CheckIMThread(Object data)
        {
            // Limits each run of this thread to at most one status message. For example, once
            // "Application not started." has been sent, a later "Not logged in." in the same run
            // is logged but not sent.
            bool bStatusSent = false;
            String strCurrentStatus = "";

            while (true)
            {
                // Check if server connection is on.
                // If not so, then exit thead.
                if (!_communicator.arePipesActive())
                {
                    // A closed channel ends polling without any attach attempt.
                    break;
                }

                // Check if Skype is running
                if (!_communicator.IsIMRunning())
                {
                   
                    strCurrentStatus = "Application not started.";
                    // This log line is written on every 3-second pass, while the send below is
                    // guarded by bStatusSent and _strPrevStatus.
                    _communicator.logger("Application not started.");
                    if (!bStatusSent && _strPrevStatus != strCurrentStatus)
                    {
                        _communicator.sendStringToChannel(strCurrentStatus);
                        _communicator.logger(strCurrentStatus);
                        _strPrevStatus = strCurrentStatus;
                        bStatusSent = true;
                    }
                    Thread.Sleep(3000);
                    continue;

                }

                // Check if Skype was logged in
                if (_skype.AttachmentStatus == TAttachmentStatus.apiAttachNotAvailable || 
                    _skype.AttachmentStatus == TAttachmentStatus.apiAttachPendingAuthorization)
                {
                    
                    // Both the unavailable state and the pending-authorization state count as not
                    // logged in, so the loop keeps waiting in either case.
                    strCurrentStatus = "Not logged in.";
                    _communicator.logger("Not Logged in.");
                    if (!bStatusSent && _strPrevStatus != strCurrentStatus)
                    {
                        _communicator.sendStringToChannel(strCurrentStatus);
                        _communicator.logger(strCurrentStatus);
                        _strPrevStatus = strCurrentStatus;
                        bStatusSent = true;
                    }
                    Thread.Sleep(3000);
                    continue;
                }

                /// May be logged in
                _communicator.logger("Attachment successfully thrown.");

                // Reaching this point means the Skype process exists and attachment is neither
                // unavailable nor pending. An idle status is sent before attaching, and the real
                // state follows from Skype_AttachmentStatus on success.
                strCurrentStatus = "FINISHED, OFF_HOLD, MUTE OFF";
                _communicator.logger("STATUS: " + strCurrentStatus);
                if (!bStatusSent && _strPrevStatus != strCurrentStatus)
                {
                    _communicator.sendStringToChannel(strCurrentStatus);
                    _communicator.logger(strCurrentStatus);
                    _strPrevStatus = strCurrentStatus;
                    bStatusSent = true;
                }

                // Attach skype.
                try
                {
                    // This first attempt runs on the poll thread, and an exception here is only
                    // written to the console. attachSkype then tries again on the UI thread.
                    _skype.Attach(5, true);
                }
                catch (Exception e)
                {
                    Console.Out.WriteLine(e.StackTrace);
                }
                // Invoke blocks until attachSkype returns. The loop then ends either way, because
                // a failed attach there starts a fresh poller.
                this.Invoke(new Action<bool>(attachSkype), true);
                break;
            }
        }

        /// <summary>
        /// Runs on the UI thread through Invoke. bDetected is not read.
        /// </summary>
        private void attachSkype(bool bDetected)
        {
            try
            {
                // Attach skype.
                _skype.Attach(5, true);
            }
            catch (Exception)
            {
                // if can not attach skype, check if there is logged user again.
                this.startCheckIMThread();
            }
        }

        private void skype_Command(Command command)
        {
            /// This is receive event of the command-output of DLL, not reply-output(for example, success and error)
            String strCommandMessage = command.Command;

            /// This is reply-output of command-result.
            /// If error, Reply is Error ... message
            /// If success, Reply is string defined by command.
            String strReplyMessage = command.Reply;

            // Only mute notifications whose Command text is empty are handled. The reply to
            // setMute carries its "SET MUTE ..." text, so it does not start the timer.
            if (strReplyMessage.Contains("MUTE ON") || strReplyMessage.Contains("MUTE OFF"))
            {
                // Disposing a pending timer cancels it. Two notifications less than 10 ms apart
                // therefore lead to a single status send.
                if (strCommandMessage.Length == 0)
                {
                    // Fires once after 10 ms (no period). The status is then read on the UI thread
                    // rather than inside the event.
                    if (_muteTimer != null)
                        _muteTimer.Dispose();
                    _muteTimer = new System.Threading.Timer(sendTimerCallback, null, 10, Timeout.Infinite);
                }
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread. Invoke moves the work to the UI thread, and the duplicate
        /// check stops an unchanged status from being sent again.
        /// </summary>
        private void sendTimerCallback(Object stateInfo)
        {
            this.Invoke(new Action<bool>(sendCurrentStatus), true);
        }


        /// <summary>
        /// Any status change of any call rebuilds the whole status rather than reporting that one
        /// call.
        /// </summary>
        private void skype_CallStatus(Call call, TCallStatus callStatus)
        {
            Console.Out.WriteLine("DEBUG: skype_CallStatus called.");
            sendCurrentStatus(true);
        }

        /// <summary>
        /// A mute change can arrive both here and through the Reply timer. The second path finds
        /// _strPrevStatus equal and sends nothing.
        /// </summary>
        private void skype_MuteChanged(bool bMuteStatus)
        {
            sendCurrentStatus(true);
        }

        /// <summary>
        /// Builds "&lt;INPROGRESS|RINGING|FINISHED&gt;, &lt;ON_HOLD|OFF_HOLD&gt;, &lt;MUTE ON|MUTE
        /// OFF&gt;" from all active calls. In-progress outranks ringing. For example, one incoming
        /// ringing call and one call on remote hold give "INPROGRESS, OFF_HOLD, ...".
        /// </summary>
        private void sendCurrentStatus(bool bCheckDuplicate = false)
        {
            bool bInProgress = false;// There's a call in progress
            bool bRinging = false;// There's a call ringing
            bool bHold = false; // First call is on hold. 
            CallCollection calls = _skype.ActiveCalls;

            // The COM collection is indexed from 1 to Count.
            for (int i = 1; i <= calls.Count; i++)
            {
                Call call = calls[i];
                // Only incoming ringing calls count, so an outgoing call that is ringing leaves
                // bRinging false.
                if (call.Status == TCallStatus.clsRinging)
                {
                    if (call.Type == TCallType.cltIncomingP2P || call.Type == TCallType.cltIncomingPSTN)
                    {
                        bRinging = true;
                    }
                }

                // A call on local hold still counts as in progress.
                if (call.Status == TCallStatus.clsInProgress || call.Status == TCallStatus.clsLocalHold)
                {
                    bInProgress = true;
                }

                // Remote hold counts as in progress and clears the hold flag, because only local
                // hold is reported as ON_HOLD.
                if (call.Status == TCallStatus.clsRemoteHold)
                {
                    bInProgress = true;
                    bHold = false;
                }

                // ON_HOLD needs the first call on local hold and every later call on local hold
                // too. For example, [LocalHold, InProgress] gives "INPROGRESS, OFF_HOLD", while
                // [LocalHold, LocalHold] gives "INPROGRESS, ON_HOLD".
                if (call.Status == TCallStatus.clsLocalHold && i == 1)
                {
                    bHold = true;
                }

                if (i > 1 && call.Status != TCallStatus.clsLocalHold)
                {
                    bHold = false;
                }

            }
            String strCurrentStatus = "";

            if (bInProgress)
            {
                strCurrentStatus = "INPROGRESS, "; // call in progress
            }
            else if (bRinging)
            {
                strCurrentStatus = "RINGING, "; // call ringing
            }
            else
            {
                strCurrentStatus = "FINISHED, ";
            }

            // Appends ON_HOLD: 1: call on hold
            if (bHold)
                strCurrentStatus += "ON_HOLD, "; // call is on hold
            else
                strCurrentStatus += "OFF_HOLD, "; // call is not on hold

            // Appends in MUTE ON : 1: mute on, 0: mute off
            if (_skype.Mute)
                strCurrentStatus += "MUTE ON";
            else
                strCurrentStatus += "MUTE OFF";

            /// Check Duplication
            if (bCheckDuplicate)
            {
                // Only the event-driven callers ask for this check. Attach success and "get
                // status" always send.
                if (_strPrevStatus == strCurrentStatus)
                    return;
            }

            // Touches txtLog, so the method must run on the UI thread.
            txtLog.AppendText("Sent Server:" + strCurrentStatus + "\n");
            _communicator.sendStringToChannel(strCurrentStatus);
            _communicator.logger(strCurrentStatus);
            // Updated only after a send, so a skipped duplicate leaves it unchanged.
            _strPrevStatus = strCurrentStatus;
        }

        ///Calls
        ///Get all calls

        private void sendCallIds()
        {
            // The reply is "CALLS" followed by space-separated call Ids. With no active calls it
            // is just "CALLS".
            String strCallIDs = "CALLS";

            CallCollection calls = _skype.ActiveCalls;
            for (int i = 1; i <= calls.Count; i++)
            {
                Call call = calls[i];

                strCallIDs += " " + call.Id.ToString();
            }
            txtLog.AppendText("Sent Server:" + strCallIDs + "\n");
            _communicator.sendStringToChannel(strCallIDs);
        }
        ///Pickup


        private void pickup()
        {
            // Answers the first ringing call in collection order. Unlike sendCurrentStatus, the
            // call type is not checked here.
            CallCollection calls = _skype.ActiveCalls;
            Call ringingCall = null;

            for (int i = 1; i <= calls.Count; i++)
            {
                Call call = calls[i];
                /// If there's in-progress call, don't pickup.
                if (call.Status == TCallStatus.clsInProgress || call.Status == TCallStatus.clsLocalHold)
                {
                    // A live or locally held call anywhere in the list cancels the pickup, even
                    // one listed after the ringing call.
                    return;
                }

                if (ringingCall == null)
                {
                    if (call.Status == TCallStatus.clsRinging)
                    {
                        ringingCall = call;
                    }
                }
            }

            if (ringingCall != null)
            {
                ringingCall.Answer();
            }
        }


        ///Hangup all calls
        private void hangup()
        {
            // Finishes live, locally held and ringing calls. Calls in other states, such as remote
            // hold, are left alone.
            CallCollection calls = _skype.ActiveCalls;
            for (int i = 1; i <= calls.Count; i++)
            {
                Call call = calls[i];

                if (call.Status == TCallStatus.clsInProgress || call.Status == TCallStatus.clsLocalHold || call.Status == TCallStatus.clsRinging)
                {
                    call.Finish();
                }
            }
        }

        private void reject()
        {
            // Every ringing call is finished, not just the first.
            CallCollection calls = _skype.ActiveCalls;
            for (int i = 1; i <= calls.Count; i++)
            {
                Call call = calls[i];

                if (call.Status == TCallStatus.clsRinging)
                {
                    call.Finish();
                }
            }
        }

        private void hold()
        {
            // Puts every live call on local hold.
            CallCollection calls = _skype.ActiveCalls;
            for (int i = 1; i <= calls.Count; i++)
            {
                Call call = calls[i];

                if (call.Status == TCallStatus.clsInProgress)
                {
                    call.Hold();
                }
            }
        }

        /// <summary>
        /// Picks the live or locally held call with the shortest Duration. It holds every live call
        /// outside that call's conference, then resumes its held members. For example, A is live at
        /// 120 and B is held at 30, both with ConferenceId 0: B is chosen, A is held and B resumes.
        /// With equal durations, the earlier call wins because the comparison is strict.
        /// </summary>
        private void unhold()
        {
            // -1 marks that no candidate has been seen yet.
            int duration = -1;
            Call shortestCall = null;
            int confID = 0;

            CallCollection calls = _skype.ActiveCalls;
            for (int i = 1; i <= calls.Count; i++)
            {
                Call call = calls[i];

                if (call.Status == TCallStatus.clsLocalHold || call.Status == TCallStatus.clsInProgress)
                {
                    if (duration == -1 || call.Duration < duration)
                    {
                        duration = call.Duration;
                        shortestCall = call;
                    }
                }
            }
            if (shortestCall == null)
            {
                return;
            }
            // ConferenceId 0 means the chosen call is in no conference, so its Id alone defines
            // the group to keep live.
            confID = shortestCall.ConferenceId;

            for (int i = 1; i <= calls.Count; i++)
            {
                Call call = calls[i];

                bool isInSameConf = false;

                if (confID != 0)
                {
                    isInSameConf = call.ConferenceId == confID;
                }
                else if (confID == 0)
                {
                    isInSameConf = call.Id == shortestCall.Id;
                }

                // Live calls inside the chosen group stay live, and held calls outside it stay
                // held.
                if (!isInSameConf)
                {
                    if (call.Status == TCallStatus.clsInProgress)
                    {
                        call.Hold();
                    }
                }
            }
            // resume
            for (int i = 1; i <= calls.Count; i++)
            {
                Call call = calls[i];
                // Only locally held members of the group are resumed, and the group is matched the
                // same way as in the loop above.
                if (confID != 0)
                {
                    if (call.ConferenceId == confID)
                    {
                        if (call.Status == TCallStatus.clsLocalHold)
                        {
                            call.Resume();
                        }
                    }
                }
                else if (confID == 0)
                {
                    if (call.Id == shortestCall.Id)
                    {
                        if (call.Status == TCallStatus.clsLocalHold)
                        {
                            call.Resume();
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Sends the mute change as a non-blocking Skype command, so the UI thread does not wait
        /// for the reply. The resulting mute state reaches the server through the Mute event.
        /// </summary>
        private void setMute(bool bMute)
        {
            Command async = new CommandClass();
            if (bMute)
            {
                async.Command = "SET MUTE ON";
            }
            else
            {
                async.Command = "SET MUTE OFF";
            }
            async.Id = 1000;
            async.Blocking = false;
            _skype.SendCommand(async);
        }

        /// <summary>
        /// Called on the pipe read thread. Invoke blocks that thread until processCommand finishes,
        /// so commands run one at a time in arrival order.
        /// </summary>
        private void onReceiveCommandFromServer(String strCommand)
        {
            this.Invoke(new Action<String>(processCommand), strCommand);
        }

        /// <summary>
        /// Raised on the read thread after both pipes are closed. Exiting the application closes
        /// the form.
        /// </summary>
        private void onServerDisconnected()
        {
            this.Invoke(new Action(disconnectedServer));
        }

        private void disconnectedServer()
        {
            Application.Exit();
        }

        private void processCommand(String strCommand)
        {
            txtLog.AppendText(String.Format("From Server:{0}\r\n", strCommand));
            runCommand(strCommand);
        }

        /// <summary>
        /// Commands are dropped silently unless Skype is attached. Matching is whole-string and
        /// case-insensitive, and unknown text gets no reply.
        /// </summary>
        private void runCommand(String strCommand)
        {
            /// Skype Active Check 
            if (_skype.AttachmentStatus != TAttachmentStatus.apiAttachSuccess)
                return;

            // To one
            if (strCommand.Equals("get calls", StringComparison.OrdinalIgnoreCase))
            {
                _communicator.logger("Received a 'get calls' command from Management application.");
                sendCallIds();
            }
            else if (strCommand.Equals("pickup", StringComparison.OrdinalIgnoreCase))
            {
                _communicator.logger("Received a 'pickup' command from Management application.");
                pickup();
            }
            else if (strCommand.Equals("hangup", StringComparison.OrdinalIgnoreCase))
            {
                _communicator.logger("Received a 'hangup' command from Management application.");
                hangup();
            }
            else if (strCommand.Equals("reject", StringComparison.OrdinalIgnoreCase))
            {
                _communicator.logger("Received a 'reject' command from Management application.");
                reject();
            }
            else if (strCommand.Equals("hold", StringComparison.OrdinalIgnoreCase))
            {
                _communicator.logger("Received a 'hold' command from Management application.");
                hold();
            }
            else if (strCommand.Equals("unhold", StringComparison.OrdinalIgnoreCase))
            {
                _communicator.logger("Received a 'unhold' command from Management application.");
                unhold();
            }
                // Common
            else if (strCommand.Equals("get status", StringComparison.OrdinalIgnoreCase))
            {
                _communicator.logger("Received a 'get status' command from Management application.");
                sendCurrentStatus();
            }
            else if (strCommand.Equals("mute on", StringComparison.OrdinalIgnoreCase))
            {
                _communicator.logger("Received a 'mute on' command from Management application.");
                setMute(true);
            }
            else if (strCommand.Equals("mute off", StringComparison.OrdinalIgnoreCase))
            {
                _communicator.logger("Received a 'mute off' command from Management application.");
                setMute(false);
            }
        }

        private void Form1_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
            // The pipe handlers are removed first, so the read thread, which ends on the closed
            // pipe, invokes nothing on the closed form.
            _communicator.OnReceivedCommandFromServer -= new Communicator.ReceivedCommandFromServer(onReceiveCommandFromServer);
            _communicator.OnServerDisconnected -= new Communicator.ServerDisconnected(onServerDisconnected);
            _communicator.destroyChannel();
        }


    }
}
