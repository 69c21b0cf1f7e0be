/*
 * Translates between Skype text-API notifications and CTI messages while tracking a single current
 * call. parseResponse reads "CALL <id> <property> <value>" lines, records the ringing call's id
 * and whether it was picked up, and returns a readable event or "". parseCommand uses that state
 * to turn CTI words into Skype command strings. It returns "" when the state does not allow the
 * command.
 */
using System;
using System.Text.RegularExpressions;

namespace SkypeClient
{
    /// <summary>
    /// Both methods return an empty string when there is nothing to report or send.
    /// </summary>
    public interface Agent
    {
        string parseResponse(string strResponse);
        string parseCommand(string strCommand);
    }
    public class SkypeAgent : Agent
    {
        /// <summary>
        /// An empty strCurrentCallID means no call is tracked. bPickedUp becomes true only when a
        /// DURATION of 1 is seen.
        /// </summary>
        private string strCurrentCallID = ""; Boolean bPickedUp;

        public delegate void SendPipeString(string strCommand);
        public delegate void SendSkypeCommand(string strCommand);

        private void parseCalls(string strResponse)
        {
            // Skips "CALLS" and the space after it; a bare "CALLS" gives no parameters. The split
            // result is not used.
            string strParams = strResponse.Substring(Math.Min("CALLS".Length + 1, strResponse.Length));
            String[] callList = strParams.Split(' ');
        }

        /// <summary>
        /// Returns an empty string for CALLS lists, non-call lines, RINGING, and unhandled
        /// properties or values.
        /// </summary>
        public string parseResponse(string strResponse)
        {
            // CallIDs List
            if (strResponse.IndexOf("CALLS") == 0)
            {
                parseCalls(strResponse);
                return "";
            }

            // The pattern is not anchored, and the greedy param1 takes every token but the last.
            // "CALL 7 STATUS RINGING" gives 7, STATUS, RINGING. "CALL 7 A B C" gives param1 "A B"
            // and param2 "C". "CALL 7 STATUS" does not match, so callid is empty.
            GroupCollection gc = Regex.Match(strResponse, @"CALL (?<callid>\d+) (?<param1>.*) (?<param2>.*)").Groups;

            string strCallID = gc["callid"].Value;

            // Not a call notification
            if (string.IsNullOrEmpty(strCallID))
            {
                return "";
            }

            // Status Changed Event
            if (gc["param1"].Value == "STATUS")
            {
                //RINGING means incoming call
                if (gc["param2"].Value == "RINGING")
                {
                    // A new ringing call replaces any tracked one and resets the pickup flag.
                    strCurrentCallID = strCallID;
                    bPickedUp = false;
                    return "";
                }
                else if (gc["param2"].Value == "MISSED")
                {
                    // The notice's call id is not compared with strCurrentCallID, so an end notice
                    // for any call clears the tracked one.
                    strCurrentCallID = "";
                    bPickedUp = false;
                    return "CALL HAS BEEN MISSED"; //MISSED

                }
                else if (gc["param2"].Value == "REFUSED")
                {
                    strCurrentCallID = "";
                    bPickedUp = false;
                    return "USER HAS REFUSED CALL"; //HANGUP
                }
                else if (gc["param2"].Value == "FINISHED")
                {
                    strCurrentCallID = "";
                    bPickedUp = false;
                    return "USER HAS ENDED THE CALL"; //HANGUP
                }
            }
            //Conf ID
            else if (gc["param1"].Value == "CONF_ID")
            {
                // Conference information is reported only while a call is tracked. Values other
                // than 0 or 1 give "".
                if (strCurrentCallID != "")
                {
                    bPickedUp = false;
                    if (gc["param2"].Value == "0")
                    {
                        return "CALL IS INCOMING(Not Conference Call)";
                    }
                    else if (gc["param2"].Value == "1")
                    {
                        return "CALL IS INCOMING(Conference Call)";
                    }
                }
            }
            // Duration reached 1: the call was picked up
            else if (gc["param1"].Value == "DURATION")
            {
                // Only the first second of duration counts as the pickup, and later DURATION
                // notices return "".
                if (gc["param2"].Value == "1")
                {
                    bPickedUp = true;
                    return "USER HAS PICKED UP CALL"; //PICKUP
                }
            }

            return "";
        }

        /// Parse command that CTI appliation sends.
        public string parseCommand(string strCommand)
        {
            // Stays empty for unknown commands or when the state forbids the action.
            String strRealCommand = "";
            ///Answer
            if (strCommand.Equals("answer", StringComparison.OrdinalIgnoreCase))
            {
                // Answer needs only a tracked call and does not look at bPickedUp.
                if (strCurrentCallID.Length > 0)
                {
                    strRealCommand = string.Format("#abc ALTER CALL {0} ANSWER", strCurrentCallID);
                }

            }

            /// Reject
            else if (strCommand.Equals("reject", StringComparison.OrdinalIgnoreCase))
            {
                // Reject and hangup produce the same HANGUP text. Reject is allowed only before
                // pickup, and hangup only after it.
                if ((strCurrentCallID.Length > 0) && !bPickedUp)
                {
                    strRealCommand = string.Format("#abc ALTER CALL {0} HANGUP", strCurrentCallID);
                }
            }

            ///Hangup
            else if (strCommand.Equals("hangup", StringComparison.OrdinalIgnoreCase))
            {
                if ((strCurrentCallID.Length > 0) && bPickedUp)
                {
                    strRealCommand = string.Format("#abc ALTER CALL {0} HANGUP", strCurrentCallID);
                }

            }

            ///mute on
            else if (strCommand.Equals("mute on", StringComparison.OrdinalIgnoreCase))
            {
                // Mute needs a tracked, picked-up call, although the resulting command names no
                // call.
                if (strCurrentCallID.Length > 0 && bPickedUp)
                {
                    strRealCommand = string.Format("SET MUTE ON");
                }

            }

            ///mute off
            else if (strCommand.Equals("mute off", StringComparison.OrdinalIgnoreCase))
            {
                if (strCurrentCallID.Length > 0 && bPickedUp)
                {
                    strRealCommand = string.Format("SET MUTE OFF");
                }

            }
            return strRealCommand;
        }
    }
}
