// Stand-in for the Skype4COM interop (SKYPE4COMLib) and the running Skype client behind it: a COM server
// of a host program, which nothing serves and no COM here runs. Only the types and members that the
// SkypeClient helper calls, under the interop's names; on Windows the real Interop.SKYPE4COMLib.dll takes
// its place. Its events are posted to the SynchronizationContext of the thread that created the Skype
// object, as COM delivers them there. The other side of the calls is typed on standard input, a line each:
//   login | logout | ring [CONF] | remotehold N | end N | mute on | mute off
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace SKYPE4COMLib
{
    public enum TAttachmentStatus { apiAttachUnknown, apiAttachSuccess, apiAttachPendingAuthorization, apiAttachNotAvailable, apiAttachAvailable }
    public enum TCallStatus { clsRinging, clsInProgress, clsLocalHold, clsRemoteHold, clsFinished }
    public enum TCallType { cltIncomingP2P, cltIncomingPSTN }

    public delegate void _ISkypeEvents_AttachmentStatusEventHandler(TAttachmentStatus Status);
    public delegate void _ISkypeEvents_CallStatusEventHandler(Call pCall, TCallStatus Status);
    public delegate void _ISkypeEvents_MuteEventHandler(bool Mute);
    public delegate void _ISkypeEvents_ReplyEventHandler(Command pCommand);

    public interface _ISkypeEvents_Event
    {
        event _ISkypeEvents_AttachmentStatusEventHandler AttachmentStatus;
        event _ISkypeEvents_CallStatusEventHandler CallStatus;
        event _ISkypeEvents_MuteEventHandler Mute;
        event _ISkypeEvents_ReplyEventHandler Reply;
    }

    public interface Command
    {
        string Command { get; set; }
        string Reply { get; set; }
        int Id { get; set; }
        bool Blocking { get; set; }
    }

    public class CommandClass : Command
    {
        private string _command = "";
        private string _reply = "";

        string Command.Command { get { return _command; } set { _command = value; } }
        public string Reply { get { return _reply; } set { _reply = value; } }
        public int Id { get; set; }
        public bool Blocking { get; set; }
    }

    public class Skype : _ISkypeEvents_Event
    {
        private readonly SynchronizationContext _context;
        private readonly List<Call> _calls = new List<Call>();
        private bool _loggedIn = true;
        private TAttachmentStatus _attachmentStatus = TAttachmentStatus.apiAttachUnknown;
        private bool _mute;
        private _ISkypeEvents_AttachmentStatusEventHandler _attachmentStatusChanged;
        private _ISkypeEvents_MuteEventHandler _muteChanged;

        public Skype()
        {
            _context = SynchronizationContext.Current ?? new SynchronizationContext();
            new Thread(readOtherSide) { IsBackground = true }.Start();
        }

        public event _ISkypeEvents_CallStatusEventHandler CallStatus;
        public event _ISkypeEvents_ReplyEventHandler Reply;

        event _ISkypeEvents_AttachmentStatusEventHandler _ISkypeEvents_Event.AttachmentStatus
        {
            add { _attachmentStatusChanged += value; }
            remove { _attachmentStatusChanged -= value; }
        }

        event _ISkypeEvents_MuteEventHandler _ISkypeEvents_Event.Mute
        {
            add { _muteChanged += value; }
            remove { _muteChanged -= value; }
        }

        public TAttachmentStatus AttachmentStatus
        {
            get { return _attachmentStatus; }
        }

        /// <summary>
        /// This is read-only in this stub. In Skype4COM, Mute can also be set.
        /// </summary>
        public bool Mute
        {
            get { return _mute; }
        }

        /// <summary>
        /// The calls that have not finished, in the order they arrived.
        /// </summary>
        public CallCollection ActiveCalls
        {
            get { return new CallCollection(_calls.FindAll(c => c.Status != TCallStatus.clsFinished)); }
        }

        /// <summary>
        /// Succeeds only while Skype runs and is logged in.
        /// </summary>
        public void Attach(int Protocol, bool Wait)
        {
            if (!_loggedIn || Process.GetProcessesByName("Skype").Length == 0)
            {
                setAttachmentStatus(TAttachmentStatus.apiAttachNotAvailable);
                throw new COMException("Skype is not available for attaching.");
            }
            setAttachmentStatus(TAttachmentStatus.apiAttachSuccess);
        }

        public void SendCommand(Command pCommand)
        {
            // Only the two mute commands are understood, and every other command gets an error
            // reply. Skype4COM passes any command on to the Skype API.
            if (pCommand.Command == "SET MUTE ON" || pCommand.Command == "SET MUTE OFF")
            {
                setMute(pCommand.Command == "SET MUTE ON");
                pCommand.Reply = _mute ? "MUTE ON" : "MUTE OFF";
            }
            else
            {
                pCommand.Reply = "ERROR Unknown command";
            }
            post(() => { if (Reply != null) Reply(pCommand); });
        }

        internal void RaiseCallStatus(Call call, TCallStatus status)
        {
            post(() => { if (CallStatus != null) CallStatus(call, status); });
        }

        private void post(Action raise)
        {
            _context.Post(_ => raise(), null);
        }

        private void setAttachmentStatus(TAttachmentStatus status)
        {
            if (_attachmentStatus != status)
            {
                _attachmentStatus = status;
                post(() => { if (_attachmentStatusChanged != null) _attachmentStatusChanged(status); });
            }
        }

        private void setMute(bool mute)
        {
            if (_mute != mute)
            {
                _mute = mute;
                post(() => { if (_muteChanged != null) _muteChanged(mute); });
            }
        }

        private void readOtherSide()
        {
            // Read as a plain stream: Mono's terminal reader holds a lock that keeps the process from exiting.
            var input = new StreamReader(Console.OpenStandardInput());
            string line;
            while ((line = input.ReadLine()) != null)
            {
                string command = line.Trim();
                post(() => Console.WriteLine(apply(command)));
            }
        }

        private string apply(string command)
        {
            string[] words = command.Split(new[] { ' ' }, 2);
            string argument = words.Length > 1 ? words[1].Trim() : "";
            int number;
            Call call = int.TryParse(argument, out number) && number >= 1 && number <= _calls.Count ? _calls[number - 1] : null;
            switch (words[0])
            {
                case "login":
                case "logout":
                    _loggedIn = words[0] == "login";
                    setAttachmentStatus(_loggedIn ? TAttachmentStatus.apiAttachAvailable : TAttachmentStatus.apiAttachNotAvailable);
                    return _loggedIn ? "logged in" : "logged out";
                case "ring":
                    call = new Call(this, _calls.Count + 1, number);
                    _calls.Add(call);
                    RaiseCallStatus(call, call.Status);
                    return "call " + call.Id + " ringing";
                case "remotehold":
                case "end":
                    if (call == null)
                    {
                        return "no call " + argument;
                    }
                    if (words[0] == "end")
                    {
                        call.Finish();
                        return "call " + call.Id + " ended";
                    }
                    call.Move(TCallStatus.clsInProgress, TCallStatus.clsRemoteHold);
                    return "call " + call.Id + " on remote hold";
                case "mute":
                    setMute(argument == "on");
                    Command notification = new CommandClass();
                    notification.Reply = _mute ? "MUTE ON" : "MUTE OFF";
                    post(() => { if (Reply != null) Reply(notification); });
                    return "mute " + argument;
            }
            return "unknown: " + command;
        }
    }

    public class Call
    {
        private readonly Skype _skype;
        private DateTime? _inProgressSince;

        internal Call(Skype skype, int id, int conferenceId)
        {
            _skype = skype;
            Id = id;
            ConferenceId = conferenceId;
            Status = TCallStatus.clsRinging;
            Type = TCallType.cltIncomingP2P;
        }

        public int Id { get; private set; }
        public TCallStatus Status { get; private set; }
        public TCallType Type { get; private set; }
        public int ConferenceId { get; private set; }

        /// <summary>
        /// Whole seconds since the call went InProgress; 0 before that.
        /// </summary>
        public int Duration
        {
            get { return _inProgressSince.HasValue ? (int)(DateTime.Now - _inProgressSince.Value).TotalSeconds : 0; }
        }

        public void Answer()
        {
            Move(TCallStatus.clsRinging, TCallStatus.clsInProgress);
        }

        public void Hold()
        {
            Move(TCallStatus.clsInProgress, TCallStatus.clsLocalHold);
        }

        public void Resume()
        {
            Move(TCallStatus.clsLocalHold, TCallStatus.clsInProgress);
        }

        public void Finish()
        {
            if (Status != TCallStatus.clsFinished)
            {
                setStatus(TCallStatus.clsFinished);
            }
        }

        /// <summary>
        /// Moves to the new status only from the given one.
        /// </summary>
        internal void Move(TCallStatus from, TCallStatus to)
        {
            if (Status == from)
            {
                setStatus(to);
            }
        }

        private void setStatus(TCallStatus status)
        {
            Status = status;
            if (status == TCallStatus.clsInProgress && !_inProgressSince.HasValue)
            {
                _inProgressSince = DateTime.Now;
            }
            _skype.RaiseCallStatus(this, status);
        }
    }

    public class CallCollection
    {
        private readonly List<Call> _calls;

        internal CallCollection(List<Call> calls)
        {
            _calls = calls;
        }

        public int Count
        {
            get { return _calls.Count; }
        }

        /// <summary>
        /// Counted from 1.
        /// </summary>
        public Call this[int index]
        {
            get { return _calls[index - 1]; }
        }
    }
}
