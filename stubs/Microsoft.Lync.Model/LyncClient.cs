// Stand-in for the Lync 2013 client API (Microsoft.Lync.Model) and the running Lync client behind it,
// which can't run here: only the types and members that the LYNCClient helper calls. Where the Lync SDK
// is installed, the real Microsoft.Lync.Model.dll takes its place.
// Its operations act later, as the real client's do: each change is posted to the SynchronizationContext
// of the thread that called GetClient, where the state is set and then the events are raised.
// The other side of the calls is typed on standard input, a line each:
//   signin | signout | ring [GROUP] | end N | mute on | mute off
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Microsoft.Lync.Model.Conversation;
using Microsoft.Lync.Model.Conversation.AudioVideo;

namespace Microsoft.Lync.Model
{
    public enum ClientState { Invalid, Uninitialized, SignedOut, SignedIn }

    public class ClientStateChangedEventArgs : EventArgs
    {
        public ClientState NewState { get; internal set; }
    }

    public class LyncClientException : Exception { }
    public class ClientNotFoundException : LyncClientException { }
    public class NotStartedByUserException : LyncClientException { }

    public class LyncClient
    {
        private static LyncClient _client;
        private readonly SynchronizationContext _context;

        public ClientState State { get; private set; }
        public bool InSuppressedMode { get; private set; }
        public ConversationManager ConversationManager { get; private set; }
        public event EventHandler<ClientStateChangedEventArgs> StateChanged;
        public event EventHandler ClientDisconnected;

        private LyncClient()
        {
            _context = SynchronizationContext.Current ?? new SynchronizationContext();
            InSuppressedMode = Environment.GetEnvironmentVariable("LYNC_UI_SUPPRESSION") == "1";
            State = InSuppressedMode ? ClientState.Uninitialized : ClientState.SignedIn;
            ConversationManager = new ConversationManager(this);
            new Thread(readOtherSide) { IsBackground = true }.Start();
        }

        /// <summary>
        /// One client for the process; there is none while no process named lync runs.
        /// </summary>
        public static LyncClient GetClient(bool sideBySide)
        {
            if (Process.GetProcessesByName("lync").Length == 0)
            {
                throw new ClientNotFoundException();
            }
            if (_client == null)
            {
                _client = new LyncClient();
            }
            return _client;
        }

        public IAsyncResult BeginInitialize(AsyncCallback callback, object state)
        {
            return Later(() => setState(ClientState.SignedOut), callback, state);
        }

        internal void Post(Action change)
        {
            _context.Post(_ => change(), null);
        }

        internal IAsyncResult Later(Action change, AsyncCallback callback, object state)
        {
            var result = new AsyncResult(state);
            Post(() =>
            {
                change();
                result.Complete();
                if (callback != null)
                {
                    callback(result);
                }
            });
            return result;
        }

        private void setState(ClientState state)
        {
            State = state;
            if (StateChanged != null)
            {
                StateChanged(this, new ClientStateChangedEventArgs { NewState = state });
            }
        }

        private void readOtherSide()
        {
            // Read as a plain stream: Mono's terminal reader holds a lock that keeps the process from exiting.
            var input = new StreamReader(Console.OpenStandardInput());
            String line;
            while ((line = input.ReadLine()) != null)
            {
                String command = line.Trim();
                Post(() => Console.WriteLine(apply(command)));
            }
        }

        private String apply(String command)
        {
            String[] words = command.Split(new[] { ' ' }, 2);
            String argument = words.Length > 1 ? words[1].Trim() : "";
            int number;
            switch (words[0])
            {
                case "signin":
                    setState(ClientState.SignedIn);
                    return "signed in";
                case "signout":
                    setState(ClientState.SignedOut);
                    return "signed out";
                case "ring":
                    return "call " + ConversationManager.Ring(argument) + " ringing";
                case "end":
                    var conversation = int.TryParse(argument, out number) ? ConversationManager.Arrived(number) : null;
                    if (conversation == null)
                    {
                        return "no call " + argument;
                    }
                    ((AVModality)conversation.Modalities[ModalityTypes.AudioVideo]).End();
                    return "call " + number + " ended";
                case "mute":
                    foreach (var c in ConversationManager.Conversations)
                    {
                        AVModality m = (AVModality)c.Modalities[ModalityTypes.AudioVideo];
                        if (m.State == ModalityState.Connected)
                        {
                            m.SetProperty(ModalityProperty.AVModalityAudioCaptureMute, argument == "on");
                        }
                    }
                    return "mute " + argument;
            }
            return "unknown: " + command;
        }
    }

    internal class AsyncResult : IAsyncResult
    {
        private readonly ManualResetEvent _done = new ManualResetEvent(false);

        internal AsyncResult(object state)
        {
            AsyncState = state;
        }

        public object AsyncState { get; private set; }
        public WaitHandle AsyncWaitHandle { get { return _done; } }
        public bool CompletedSynchronously { get { return false; } }
        public bool IsCompleted { get; private set; }

        internal void Complete()
        {
            IsCompleted = true;
            _done.Set();
        }
    }
}

namespace Microsoft.Lync.Model.Conversation
{
    public enum ModalityTypes { AudioVideo }
    public enum ModalityState { Disconnected, Notified, Joining, Connected, OnHold }
    public enum ModalityProperty { AVModalityAudioCaptureMute }
    public enum ModalityDisconnectReason { None, Forfeited }
    public enum ConversationProperty { GroupId }

    public class ConversationManagerEventArgs : EventArgs
    {
        public Conversation Conversation { get; internal set; }
    }

    public class ModalityStateChangedEventArgs : EventArgs
    {
        public ModalityState OldState { get; internal set; }
        public ModalityState NewState { get; internal set; }
    }

    public class ModalityPropertyChangedEventArgs : EventArgs
    {
        public ModalityProperty Property { get; internal set; }
    }

    public class ConversationManager
    {
        private readonly LyncClient _client;
        private readonly List<Conversation> _arrived = new List<Conversation>();

        internal ConversationManager(LyncClient client)
        {
            _client = client;
            Conversations = new List<Conversation>();
        }

        public IList<Conversation> Conversations { get; private set; }
        public event EventHandler<ConversationManagerEventArgs> ConversationAdded;
        public event EventHandler<ConversationManagerEventArgs> ConversationRemoved;

        /// <summary>
        /// An incoming call: a new conversation whose audio is Notified. Returns its number, from 1.
        /// </summary>
        internal int Ring(String groupId)
        {
            Conversation conversation = new Conversation(_client, groupId);
            _arrived.Add(conversation);
            Conversations.Add(conversation);
            raise(ConversationAdded, conversation);
            return _arrived.Count;
        }

        internal Conversation Arrived(int number)
        {
            return number >= 1 && number <= _arrived.Count ? _arrived[number - 1] : null;
        }

        internal void Remove(Conversation conversation)
        {
            if (Conversations.Remove(conversation))
            {
                raise(ConversationRemoved, conversation);
            }
        }

        private void raise(EventHandler<ConversationManagerEventArgs> handler, Conversation conversation)
        {
            if (handler != null)
            {
                handler(this, new ConversationManagerEventArgs { Conversation = conversation });
            }
        }
    }

    public class Conversation
    {
        internal Conversation(LyncClient client, String groupId)
        {
            Client = client;
            Properties = new Dictionary<ConversationProperty, object> { { ConversationProperty.GroupId, groupId } };
            Modalities = new Dictionary<ModalityTypes, Modality> { { ModalityTypes.AudioVideo, new AVModality(this) } };
        }

        internal LyncClient Client { get; private set; }
        public IDictionary<ModalityTypes, Modality> Modalities { get; private set; }
        public IDictionary<ConversationProperty, object> Properties { get; private set; }
    }

    public class Modality
    {
        internal Modality(Conversation conversation, ModalityState state)
        {
            Conversation = conversation;
            State = state;
        }

        public Conversation Conversation { get; private set; }
        public ModalityState State { get; private set; }
        public event EventHandler<ModalityStateChangedEventArgs> ModalityStateChanged;

        internal void SetState(ModalityState state)
        {
            ModalityState oldState = State;
            State = state;
            if (ModalityStateChanged != null)
            {
                ModalityStateChanged(this, new ModalityStateChangedEventArgs { OldState = oldState, NewState = state });
            }
        }

        /// <summary>
        /// Moves to the new state only from the given one.
        /// </summary>
        internal void Move(ModalityState from, ModalityState to)
        {
            if (State == from)
            {
                SetState(to);
            }
        }

        /// <summary>
        /// The call is disconnected, then its conversation leaves the manager.
        /// </summary>
        internal void End()
        {
            if (State != ModalityState.Disconnected)
            {
                SetState(ModalityState.Disconnected);
                Conversation.Client.ConversationManager.Remove(Conversation);
            }
        }
    }
}

namespace Microsoft.Lync.Model.Conversation.AudioVideo
{
    public class AVModality : Modality
    {
        internal AVModality(Conversation conversation) : base(conversation, ModalityState.Notified)
        {
            Properties = new Dictionary<ModalityProperty, object> { { ModalityProperty.AVModalityAudioCaptureMute, false } };
        }

        public IDictionary<ModalityProperty, object> Properties { get; private set; }
        public event EventHandler<ModalityPropertyChangedEventArgs> AVModalityPropertyChanged;

        private LyncClient client
        {
            get { return Conversation.Client; }
        }

        public void Accept()
        {
            client.Post(() => Move(ModalityState.Notified, ModalityState.Connected));
        }

        public void Reject(ModalityDisconnectReason reason)
        {
            client.Post(End);
        }

        public IAsyncResult BeginDisconnect(ModalityDisconnectReason reason, AsyncCallback callback, object state)
        {
            return client.Later(End, callback, state);
        }

        /// <summary>
        /// This returns at once and never throws. Under the asynchronous pattern the Lync SDK
        /// follows, an End call waits for its operation and rethrows any error it met; EndHold and
        /// EndRetrieve here behave the same way.
        /// </summary>
        public void EndDisconnect(IAsyncResult result)
        {
        }

        public IAsyncResult BeginHold(AsyncCallback callback, object state)
        {
            return client.Later(() => Move(ModalityState.Connected, ModalityState.OnHold), callback, state);
        }

        public void EndHold(IAsyncResult result)
        {
        }

        public IAsyncResult BeginRetrieve(AsyncCallback callback, object state)
        {
            return client.Later(() => Move(ModalityState.OnHold, ModalityState.Connected), callback, state);
        }

        public void EndRetrieve(IAsyncResult result)
        {
        }

        public IAsyncResult BeginSetProperty(ModalityProperty property, object value, AsyncCallback callback, object state)
        {
            return client.Later(() => SetProperty(property, value), callback, state);
        }

        internal void SetProperty(ModalityProperty property, object value)
        {
            Properties[property] = value;
            if (AVModalityPropertyChanged != null)
            {
                AVModalityPropertyChanged(this, new ModalityPropertyChangedEventArgs { Property = property });
            }
        }
    }
}
