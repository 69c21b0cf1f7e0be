/*
 * Connects a running Lync client to a server program reached through Communicator. Text commands
 * from the server drive call control, and call changes are reported back as one-line status
 * strings. Form1_Load opens the channel first, then startLync attaches to the Lync process. If
 * Lync is absent or not ready, a background thread polls for it every three seconds and retries on
 * the UI thread. Once attached, client, conversation and audio/video modality events all lead to
 * sendCurrentStatus, which rebuilds the status from every conversation and uses _strPrevStatus to
 * skip repeats.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;

using Microsoft.Lync.Model;
using Microsoft.Lync.Model.Conversation;
using System.Diagnostics;
using Microsoft.Lync.Model.Conversation.AudioVideo;

namespace LYNCClient
{
    public partial class Form1 : Form
    {
        // Instance of the Lync client we obtain when the form initializes
        private Microsoft.Lync.Model.LyncClient client;
        /// <summary>
        /// Conversations whose audio reached Connected, kept in order of arrival; unhold treats the
        /// last entry as the call to resume. An entry is added only if it is absent, and it is
        /// removed on Disconnected or when its conversation is removed.
        /// </summary>
        private List<Conversation> _activeConversations = new List<Conversation>();
        /// <summary>
        /// Channel to the server; its command and disconnect handlers below use Invoke to reach the
        /// UI thread before touching the form.
        /// </summary>
        private Communicator _communicator = new Communicator();
        /// <summary>
        /// Last status string sent. Every status string contains a hold flag and is never empty, so
        /// the first computed status always differs from this starting value.
        /// </summary>
        private string _strPrevStatus = "";

        public Form1()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns true only when a client object was obtained and is not Invalid. If Lync is not
        /// running or was not started by the user, the exception is swallowed and false is
        /// returned.
        /// </summary>
        private bool createLyncClient()
        {
            try
            {
                // Grab reference to running Lync client
                client = Microsoft.Lync.Model.LyncClient.GetClient(false);

                // If the client is not in a valid state yet, wait a moment and report failure
                if (client.State == ClientState.Invalid)
                {
                    // On Invalid the calling thread pauses two seconds before reporting failure; a
                    // false result makes startLync start the polling thread.
                    System.Threading.Thread.Sleep(2000);
                    return false;
                }
                return true;
            }
            catch (ClientNotFoundException)
            {
            }
            catch (NotStartedByUserException)
            {
            }
            return false;
        }

        /// <summary>
        /// Subscribes to client state events, then either begins initialization in suppressed mode
        /// or attaches the conversation handlers directly and publishes the sign-in state.
        /// </summary>
        private bool startLyncClient()
        {
            client.StateChanged += new EventHandler<ClientStateChangedEventArgs>(client_StateChanged);
            client.ClientDisconnected += client_ClientDisconnected;

            // On this path the conversation handlers are attached only in ClientInitialized, after
            // BeginInitialize completes.
            if (client.InSuppressedMode && client.State == ClientState.Uninitialized)
            {
                try
                {
                    client.BeginInitialize(new AsyncCallback(ClientInitialized), null);
                }
                catch (LyncClientException lyncClientException)
                {
                    Console.WriteLine(lyncClientException);
                }
                catch (SystemException systemException)
                {
                    // Only the exception types listed in LyncModelExceptionHelper are logged and
                    // swallowed; any other SystemException propagates to the caller.
                    if (LyncModelExceptionHelper.IsLyncException(systemException))
                    {
                        // Log the exception thrown by the Lync Model API. 
                        Console.WriteLine("Error: " + systemException);
                    }
                    else
                    {
                        // Rethrow the SystemException which did not come from the Lync Model API. 
                        throw;
                    }
                }
            }
            else
            {
                // Wire up conversation events
                client.ConversationManager.ConversationAdded += new EventHandler<ConversationManagerEventArgs>(ConversationManager_ConversationAdded);
                client.ConversationManager.ConversationRemoved += new EventHandler<ConversationManagerEventArgs>(ConversationManager_ConversationRemoved);
                // Call method for updating status on client
                updateStatus();
                // Calls already there when the helper attaches get the same first scan as at sign-in.
                if (client.State == ClientState.SignedIn && client.ConversationManager.Conversations.Count > 0)
                {
                    sendCurrentStatus(false, true);
                }
            }

            // Returns true even when initialization threw and the error was logged; startLync does
            // not read the result.
            return true;
        }

        /// <summary>
        /// Every later step sends status through the channel, so the channel is created first;
        /// without a server the form closes at once. The command and disconnect handlers are
        /// attached before startReadThread is called.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {
            if (!_communicator.createChannel())
            {
                MessageBox.Show("Please start server program first.");
                Close();
                return;
            }
            _communicator.OnReceivedCommandFromServer += new Communicator.ReceivedCommandFromServer(onReceiveCommandFromServer);
            _communicator.OnServerDisconnected += new Communicator.ServerDisconnected(onServerDisconnected);
            _communicator.startReadThread();

            // The server is told up front when Lync is not running; startLync then repeats the
            // same check and falls back to polling.
            Process p = _communicator.IsIMRunning();
            if (p == null)
            {
                _communicator.sendStringToChannel("Application not started.");
                _communicator.logger("Application not started.");
            }

            startLync(true);
        }

        /// <summary>
        /// Maps the client state to the label and to a message for the server. SignedIn sends the
        /// idle string, the same one sendCurrentStatus builds when there are no calls. Every other
        /// state, including pending ones, sends 'Not logged in.'
        /// </summary>
        private void updateStatus()
        {
            if (client.State == ClientState.SignedIn)
            {
                lblStatus.Text = "Signed In";
                _communicator.sendStringToChannel("FINISHED, OFF_HOLD, MUTE OFF");
                _communicator.logger("Logged in.");
            }
            else if (client.State == ClientState.SignedOut)
            {
                lblStatus.Text = "Signed Out";
                _communicator.sendStringToChannel("Not logged in.");
                _communicator.logger("Not logged in.");
            }
            else
            {
                lblStatus.Text = "Pending";
                _communicator.sendStringToChannel("Not logged in.");
                _communicator.logger("Login process is pending.");
            }
        }

        // This callback method completes the initialization of the client when 
        // it is configured to use the suppressed UI. 
        private void ClientInitialized(IAsyncResult ar)
        {
            // Wire up conversation events
            client.ConversationManager.ConversationAdded += new EventHandler<ConversationManagerEventArgs>(ConversationManager_ConversationAdded);
            client.ConversationManager.ConversationRemoved += new EventHandler<ConversationManagerEventArgs>(ConversationManager_ConversationRemoved);
        }

        /// <summary>
        /// Builds one status string from the audio/video modality of every conversation. The string
        /// has a call phase (INPROGRESS, RINGING, FINISHED, or none while only an outgoing call is
        /// joining), then a hold flag, then a mute flag. For example, one connected unmuted call
        /// gives 'INPROGRESS, OFF_HOLD, MUTE OFF'. bCheckDuplicate drops a string equal to the last
        /// one sent; bFirstTime also hooks modality events and records calls already connected or
        /// held.
        /// </summary>
        private void sendCurrentStatus(bool bCheckDuplicate = false, bool bFirstTime = false)
        {
            bool bInProgress = false;
            bool bRingingIn = false;
            bool bRingingOut = false;
            bool bHold = false;
            // Mute starts true and is ANDed with each connected call's capture-mute flag. It stays
            // true unless some connected call is unmuted or a call is ringing in or out, and the
            // FINISHED branch forces it off.
            bool bMute = true;

            ConversationManager cm = client.ConversationManager;
            int nConversations = 0;
            foreach (Conversation c in cm.Conversations)
            {
                AVModality m = (AVModality)c.Modalities[ModalityTypes.AudioVideo];

                if (m.State == ModalityState.Notified)
                {
                    bRingingIn = true;
                    bMute = false;
                }

                if (m.State == ModalityState.Joining)
                {
                    bRingingOut = true;
                    bMute = false;
                }

                if (m.State == ModalityState.Connected || m.State == ModalityState.OnHold)
                {
                    bInProgress = true;
                }

                // Only the first conversation in the list can set hold, and any later Connected
                // one clears it. For example, [OnHold, Connected] gives OFF_HOLD, [OnHold, OnHold]
                // gives ON_HOLD, and [Connected, OnHold] gives OFF_HOLD.
                if (nConversations == 0 && m.State == ModalityState.OnHold)
                {
                    bHold = true;
                }

                if (nConversations > 0 && m.State == ModalityState.Connected)
                {
                    bHold = false;
                }

                if (m.State == ModalityState.Connected)
                {
                    bMute &= (bool)m.Properties[ModalityProperty.AVModalityAudioCaptureMute];
                }

                if (bFirstTime)
                {
                    m.ModalityStateChanged += new EventHandler<ModalityStateChangedEventArgs>(avModality_ModalityStateChanged);
                    m.AVModalityPropertyChanged += new EventHandler<ModalityPropertyChangedEventArgs>(avModality_PropertyChanged);

                    if (m.State == ModalityState.Connected || m.State == ModalityState.OnHold)
                    {
                        if (_activeConversations.IndexOf(m.Conversation) == -1)
                        {
                            _activeConversations.Add(m.Conversation);
                        }
                    }
                }

                nConversations++;
            }

            String strStatus = "";
            // A connected or held call outranks ringing. For example, [OnHold, Notified] gives
            // 'INPROGRESS, ON_HOLD, MUTE OFF', because the ringing call clears mute.
            if (bInProgress)
            {
                strStatus = "INPROGRESS, ";
            }
            else if (bRingingIn)
            {
                strStatus = "RINGING, ";
            }
            else if (!bRingingOut)
            {
                strStatus = "FINISHED, ";
                bMute = false;
            }

            if (bHold)
            {
                strStatus += "ON_HOLD, ";
            }
            else
            {
                strStatus += "OFF_HOLD, ";
            }

            if (bMute)
            {
                strStatus += "MUTE ON";
            }
            else
            {
                strStatus += "MUTE OFF";
            }

            // 'get status' requests and sign-in scans pass false here, so they always send even
            // when the string is unchanged.
            if (bCheckDuplicate && _strPrevStatus == strStatus)
            {
                return;
            }

            // BeginInvoke queues the log line on the UI thread without waiting, because this
            // method is also called directly from Lync event handlers.
            this.BeginInvoke(new MethodInvoker(() =>
            {
                addLog("Sent Server:" + strStatus + "\n");
            }));

            _communicator.logger(strStatus);
            _communicator.sendStringToChannel(strStatus);
            // Recorded after sending, so the next duplicate check compares against what the server
            // last received.
            _strPrevStatus = strStatus;
        }

        /// <summary>
        /// A new conversation is hooked before the status is sent, so its later ringing, connect
        /// and mute changes are reported too.
        /// </summary>
        private void ConversationManager_ConversationAdded(object sender, ConversationManagerEventArgs e)
        {
            AVModality m = (AVModality)e.Conversation.Modalities[ModalityTypes.AudioVideo];
            m.ModalityStateChanged += new EventHandler<ModalityStateChangedEventArgs>(avModality_ModalityStateChanged);
            m.AVModalityPropertyChanged += new EventHandler<ModalityPropertyChangedEventArgs>(avModality_PropertyChanged);

            sendCurrentStatus(true);
        }

        /// <summary>
        /// Mute changes are reported only for calls that are connected or held; a mute change on
        /// any other call sends nothing.
        /// </summary>
        private void avModality_PropertyChanged(object sender, ModalityPropertyChangedEventArgs e)
        {
            AVModality m = (AVModality)sender;

            if (e.Property == ModalityProperty.AVModalityAudioCaptureMute)
            {
                if (m.State == ModalityState.Connected || m.State == ModalityState.OnHold)
                {
                    sendCurrentStatus(true);
                }
            }
        }

        private void avModality_ModalityStateChanged(object sender, ModalityStateChangedEventArgs e)
        {
            AVModality m = (AVModality)sender;

            // Every call that gets connected is tracked here, whether it was placed or answered;
            // calls that existed before sign-in are added during the sign-in scan.
            if (e.NewState == ModalityState.Connected)
            {
                if (_activeConversations.IndexOf(m.Conversation) == -1)
                {
                    _activeConversations.Add(m.Conversation);
                }
            }
            else if (e.NewState == ModalityState.Disconnected)
            {
                _activeConversations.Remove(m.Conversation);
            }

            // Every state change rebuilds the status, including Notified and Joining, which drive
            // RINGING and the outgoing case; the duplicate check drops changes that leave the
            // string the same.
            sendCurrentStatus(true);
        }

        /// <summary>
        /// The entry is removed here as well as on Disconnected; List.Remove does nothing for an
        /// absent item, so both paths can run for one call.
        /// </summary>
        private void ConversationManager_ConversationRemoved(object sender, ConversationManagerEventArgs e)
        {
            _activeConversations.Remove(e.Conversation);
            sendCurrentStatus(true);
        }

        /// <summary>
        /// Client handlers are detached only if a client was obtained; client stays null when
        /// GetClient threw.
        /// </summary>
        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (client != null)
            {
                client.StateChanged -= new EventHandler<ClientStateChangedEventArgs>(client_StateChanged);
                client.ClientDisconnected -= new EventHandler(client_ClientDisconnected);
            }
            // Closing the pipes ends the read thread, which would otherwise keep the process alive;
            // its handlers are removed first, so it invokes nothing on the closed form.
            _communicator.OnReceivedCommandFromServer -= new Communicator.ReceivedCommandFromServer(onReceiveCommandFromServer);
            _communicator.OnServerDisconnected -= new Communicator.ServerDisconnected(onServerDisconnected);
            _communicator.destroyChannel();
        }

        /// <summary>
        /// WinForms controls must be touched on the UI thread, which is why the other methods reach
        /// this through Invoke or BeginInvoke.
        /// </summary>
        private void addLog(String strLog)
        {
            txtLog.AppendText(strLog + "\r\n");
        }

        /// <summary>
        /// The body touches the label and the log, so it is queued onto the UI thread. On reaching
        /// SignedIn it runs the first-time scan, which hooks existing calls and reports them
        /// unconditionally.
        /// </summary>
        private void client_StateChanged(object sender, ClientStateChangedEventArgs e)
        {
            this.BeginInvoke(new MethodInvoker(() =>
            {
                addLog(e.NewState.ToString());
                updateStatus();

                if (e.NewState == ClientState.SignedIn)
                {
                    sendCurrentStatus(false, true);
                }
            }));
        }

        void client_ClientDisconnected(object sender, EventArgs e)
        {
            this.BeginInvoke(new MethodInvoker(() =>
            {
            }));
        }

        private void startCheckIMThread()
        {
            // The polling thread is a background thread, so it does not keep the process alive
            // once the server has closed the pipes.
            Thread t = new Thread(new ParameterizedThreadStart(CheckIMThread));
            t.IsBackground = true;
            t.Start();
        }

        /// <summary>
        /// Polls every three seconds until the Lync process appears, then waits one more interval
        /// and calls startLync on the UI thread. Invoke blocks this thread until startLync returns.
        /// If startLync fails again, it starts a fresh polling thread, so retries continue with no
        /// limit.
        /// </summary>
        private void CheckIMThread(object data)
        {
            while (true)
            {
                Process p = _communicator.IsIMRunning();
                if (p != null)
                {
                    Thread.Sleep(3000);
                    break;
                }
                Thread.Sleep(3000);
            }
            this.Invoke(new Action<bool>(startLync), true);
        }

        /// <summary>
        /// When the watched Lync process exits, the server is told and polling restarts, so a later
        /// Lync instance is attached through startLync.
        /// </summary>
        private void lyncProcess_Exited(object sender, EventArgs arg)
        {
            _communicator.sendStringToChannel("Application not started.");
            _communicator.logger("Application not started.");
            startCheckIMThread();
        }

        /// <summary>
        /// Attaches only when the process is found and createLyncClient succeeds, and then watches
        /// that process for exit; any other outcome starts polling.
        /// </summary>
        private void startLync(bool bDetected)
        {
            Process p = _communicator.IsIMRunning();
            if (p != null)
            {
                if (createLyncClient())
                {
                    startLyncClient();

                    // Process.Exited is raised only when EnableRaisingEvents is true.
                    p.EnableRaisingEvents = true;
                    p.Exited += lyncProcess_Exited;
                    return;
                }
            }

            startCheckIMThread();
        }

        /// <summary>
        /// Invoke runs processCommand on the UI thread and blocks the calling thread until it
        /// returns.
        /// </summary>
        private void onReceiveCommandFromServer(String strCommand)
        {
            this.Invoke(new Action<string>(processCommand), strCommand);
        }

        private void onServerDisconnected()
        {
            this.Invoke(new Action(disconnectedServer));
        }

        /// <summary>
        /// Losing the server ends the whole application; Application.Exit raises FormClosing, which
        /// detaches the handlers and destroys the channel.
        /// </summary>
        private void disconnectedServer()
        {
            Application.Exit();
        }

        // Pickup (Accept)
        private void pickup()
        {
            // Answers nothing while any call is connected or held, even if that call comes after
            // the ringing one in the list. Otherwise it accepts only the first ringing call found,
            // even when several are ringing.
            ConversationManager cm = client.ConversationManager;
            AVModality incomingCall = null;
            foreach (Conversation c in cm.Conversations)
            {
                AVModality m = (AVModality)c.Modalities[ModalityTypes.AudioVideo];
                if (m.State == ModalityState.Connected || m.State == ModalityState.OnHold)
                {
                    return;
                }
                if (incomingCall == null && m.State == ModalityState.Notified)
                {
                    incomingCall = m;
                }
            }

            if (incomingCall != null)
            {
                incomingCall.Accept();
            }
        }

        // Reject
        private void reject()
        {
            // Rejects every ringing call, not just the first one.
            ConversationManager cm = client.ConversationManager;
            foreach (Conversation c in cm.Conversations)
            {
                AVModality m = (AVModality)c.Modalities[ModalityTypes.AudioVideo];
                if (m.State == ModalityState.Notified)
                {
                    m.Reject(ModalityDisconnectReason.Forfeited);
                }
            }
        }

        // Hang up
        private void hangup()
        {
            // Ends every connected, held or ringing call. Each disconnect is asynchronous, and
            // AsyncOperationHandler finishes it and logs any error from EndDisconnect.
            ConversationManager cm = client.ConversationManager;
            foreach (Conversation c in cm.Conversations)
            {
                AVModality m = (AVModality)c.Modalities[ModalityTypes.AudioVideo];
                if (m.State == ModalityState.Connected || m.State == ModalityState.OnHold || m.State == ModalityState.Notified)
                {
                    var callback = new AsyncCallback(new AsyncOperationHandler(m.EndDisconnect).Callback);
                    m.BeginDisconnect(ModalityDisconnectReason.None, callback, null);
                }
            }
        }

        // Hold

        private void hold()
        {
            // Puts every connected call on hold; calls that are already held or ringing are left
            // alone.
            ConversationManager cm = client.ConversationManager;

            foreach (Conversation c in cm.Conversations)
            {
                AVModality m = (AVModality)c.Modalities[ModalityTypes.AudioVideo];

                if (m.State == ModalityState.Connected)
                {
                    var callback = new AsyncCallback(new AsyncOperationHandler(m.EndHold).Callback);
                    m.BeginHold(callback, null);
                }
            }
        }

        // Unhold
        private void unhold()
        {
            // With no tracked call there is nothing to resume. Otherwise the most recently
            // connected tracked call is the target: every other connected call is put on hold, the
            // target is retrieved if it is held, and then mute is cleared. A non-empty GroupId
            // widens the target to all conversations sharing that id.
            if (_activeConversations.Count == 0)
            {
                return;
            }

            ConversationManager cm = client.ConversationManager;

            Conversation activeConversation = _activeConversations[_activeConversations.Count - 1];
            // A null or empty GroupId means the call is treated as a single call, not as part of a
            // group.
            String strGroupId = (String)activeConversation.Properties[ConversationProperty.GroupId];
            bool bIsGroup = strGroupId != null && strGroupId.Length > 0;

            foreach (Conversation c in cm.Conversations)
            {
                AVModality m = (AVModality)c.Modalities[ModalityTypes.AudioVideo];

                if (!bIsGroup)
                {
                    if (c != activeConversation && m.State == ModalityState.Connected)
                    {
                        var callback = new AsyncCallback(new AsyncOperationHandler(m.EndHold).Callback);
                        m.BeginHold(callback, null);
                    }
                }

                if (bIsGroup)
                {
                    String strTempGroupId = (String)c.Properties[ConversationProperty.GroupId];
                    if (strTempGroupId != strGroupId && m.State == ModalityState.Connected)
                    {
                        var callback = new AsyncCallback(new AsyncOperationHandler(m.EndHold).Callback);
                        m.BeginHold(callback, null);
                    }
                }
            }

            // This pass starts once the hold requests have been issued, not once they have
            // finished, because BeginHold returns at once.
            foreach (Conversation c in cm.Conversations)
            {
                AVModality m = (AVModality)c.Modalities[ModalityTypes.AudioVideo];

                if (!bIsGroup)
                {
                    if (c == activeConversation && m.State == ModalityState.OnHold)
                    {
                        var callback = new AsyncCallback(new AsyncOperationHandler(m.EndRetrieve).Callback);
                        m.BeginRetrieve(callback, null);
                    }
                }
                if (bIsGroup)
                {
                    String strTempGroupId = (String)c.Properties[ConversationProperty.GroupId];
                    if (strTempGroupId == strGroupId && m.State == ModalityState.OnHold)
                    {
                        var callback = new AsyncCallback(new AsyncOperationHandler(m.EndRetrieve).Callback);
                        m.BeginRetrieve(callback, null);
                    }
                }
            }

            // Clears mute on the calls that are Connected at this moment.
            setMute(false);
        }

        // Util function for AsycEnd methods
        private class AsyncOperationHandler
        {
            private Action<IAsyncResult> endOperation;

            public AsyncOperationHandler(Action<IAsyncResult> endOperation)
            {
                this.endOperation = endOperation;
            }

            /// <summary>
            /// Runs the End method of an asynchronous Lync operation and writes any exception to
            /// the console, so the exception does not escape the callback.
            /// </summary>
            public void Callback(IAsyncResult ar)
            {
                try
                {
                    endOperation(ar);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                }
            }
        }

        // Mute
        private void setMute(bool bMute)
        {
            // Sets mute asynchronously with no callback, and only on Connected calls; held calls
            // keep their setting. The resulting property change reaches
            // avModality_PropertyChanged, which reports it.
            ConversationManager cm = client.ConversationManager;

            foreach (Conversation c in cm.Conversations)
            {
                AVModality m = (AVModality)c.Modalities[ModalityTypes.AudioVideo];

                if (m.State == ModalityState.Connected)
                {
                    m.BeginSetProperty(ModalityProperty.AVModalityAudioCaptureMute, bMute, null, null);
                }
            }
        }

        /// <summary>
        /// Commands match the whole string, ignoring case, so 'Mute On' matches but a padded ' mute
        /// on' does not; an unknown command is only written to the log box.
        /// </summary>
        private void processCommand(String strCommand)
        {
            addLog(String.Format("From Server:{0}", strCommand));

            if (strCommand.Equals("pickup", System.StringComparison.OrdinalIgnoreCase))
            {
                _communicator.logger("Received a 'pickup' command from Management application.");
                pickup();
            }
            else if (strCommand.Equals("reject", System.StringComparison.OrdinalIgnoreCase))
            {
                _communicator.logger("Received a 'reject' command from Management application.");
                reject();
            }
            else if (strCommand.Equals("hangup", System.StringComparison.OrdinalIgnoreCase))
            {
                _communicator.logger("Received a 'hangup' command from Management application.");
                hangup();
            }
            else if (strCommand.Equals("hold", System.StringComparison.OrdinalIgnoreCase))
            {
                _communicator.logger("Received a 'hold' command from Management application.");
                hold();
            }
            else if (strCommand.Equals("unhold", System.StringComparison.OrdinalIgnoreCase))
            {
                _communicator.logger("Received a 'unhold' command from Management application.");
                unhold();
            }
            else if (strCommand.Equals("mute on", System.StringComparison.OrdinalIgnoreCase))
            {
                _communicator.logger("Received a 'mute on' command from Management application.");
                setMute(true);
            }
            else if (strCommand.Equals("mute off", System.StringComparison.OrdinalIgnoreCase))
            {
                _communicator.logger("Received a 'mute off' command from Management application.");
                setMute(false);
            }
            else if (strCommand.Equals("get status", System.StringComparison.OrdinalIgnoreCase))
            {
                _communicator.logger("Received a 'get status' command from Management application.");
                sendCurrentStatus();
            }
        }
    }
}
