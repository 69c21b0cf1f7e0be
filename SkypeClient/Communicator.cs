using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Security.Principal;
using System.Diagnostics;

namespace SkypeClient
{
    /// <summary>
    /// Client end of a pair of local named pipes to the CTI application: one pipe carries commands
    /// in, the other carries status out.
    /// </summary>
    public class Communicator
    {
        /// Called When CTI Application send command string to Skype client.
        public delegate void ReceivedCommandFromServer(string strCommand);
        public event ReceivedCommandFromServer OnReceivedCommandFromServer = null;

        /// Called When CTI Application is disconnected.
        public delegate void ServerDisconnected();
        public event ServerDisconnected OnServerDisconnected = null;

        /// Named Pipe Client that receive data from CTI application
        private NamedPipeClientStream readPipeClient = null;

        /// Named Pipe Client that send data to CTI application
        private NamedPipeClientStream writePipeClient = null;

        public bool createChannel()
        {
            try
            {
                // Read Named-Pipe Client
                readPipeClient = new NamedPipeClientStream(Consts.ReadPipeName);
                // Connect waits at most 5000 ms for the server; a timeout or any other failure
                // makes the method return false.
                readPipeClient.Connect(5000);

                // Write Named-Pipe Client
                writePipeClient = new NamedPipeClientStream(Consts.WritePipeName);
                // If the read pipe connected but this one fails, false is returned and the read
                // pipe stays open.
                writePipeClient.Connect(5000);
                return true;
            }
            catch (Exception )
            {
                return false;
            }
        }

        /// <summary>
        /// Closes only pipes that are still connected, so it can run after readThread has already
        /// closed them.
        /// </summary>
        public void destroyChannel()
        {
            if (readPipeClient != null && readPipeClient.IsConnected)
            {
                readPipeClient.Close();
            }
            if (writePipeClient != null && writePipeClient.IsConnected)
            {
                writePipeClient.Close();
            }
        }

        /// <summary>
        /// Both pipes must be connected; the status-polling loop in Form1 stops as soon as this
        /// turns false.
        /// </summary>
        public bool arePipesActive()
        {
            bool bActive = false;
            if (readPipeClient != null && readPipeClient.IsConnected &&
                writePipeClient != null && writePipeClient.IsConnected)
            {
                bActive = true;
            }
            return bActive;
        }

        /// Start thread that receive data from CTI application
        public void startReadThread()
        {
            // A foreground thread, so the process keeps running until the pipe closes.
            Thread readThread = new Thread(new ParameterizedThreadStart(this.readThread));
            readThread.Start();
        }


        /// Check if Skype.exe is running.
        /// if Skype is running return true, otherwise, return false.
        public bool IsIMRunning()
        {
            try
            {
                // Matches on process name only, without the ".exe" extension.
                Process[] procRunning = Process.GetProcessesByName("Skype");
                if (0 == procRunning.Length)
                    return false;
                else
                    return true;
            }
            catch (Exception e)
            {
                Console.Out.WriteLine(e.StackTrace);
                return false;
            }
        }

        public void logger(String log)
        {

            // The log folder is not created here; AppendAllText throws if it does not exist.
            String folderPath = System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\ELVAVEL_UC_Device_Manager\\Skype.log";

            File.AppendAllText(folderPath, System.DateTime.Now.ToString() + " " + log + Environment.NewLine);

        }
        /// Threading method that receive data from  CTI Application.
        private void readThread(Object data)
        {
            // Incoming commands are newline-delimited, while outgoing strings are NUL-delimited in
            // sendStringToChannel.
            StreamReader inStream = new StreamReader(readPipeClient);
            while (true)
            {
                try
                {
                    String strCommand = inStream.ReadLine();
                    // Null means the server closed its end.
                    if (strCommand == null)
                        break;

                    // Strips NUL characters, so a command framed with the outgoing delimiter still
                    // compares equal.
                    strCommand = strCommand.Replace("\0", String.Empty);
                    // Call received from Application
                    if (OnReceivedCommandFromServer != null)
                    {
                        // Raised on this background thread; handlers must marshal to the UI thread
                        // themselves.
                        OnReceivedCommandFromServer(strCommand);
                    }
                }
                catch (Exception)
                {
                    // A closed or broken pipe throws on every read, so the loop ends there too.
                    if (!readPipeClient.IsConnected)
                        break;
                }
            }

            // Both pipes are closed before the disconnect event so the polling thread's
            // arePipesActive check sees them as closed.
            readPipeClient.Close();
            writePipeClient.Close();
            // Disconected 
            if (OnServerDisconnected != null)
            {
                OnServerDisconnected();
            }
        }

        /// Send data to CTI Application 
        public void sendStringToChannel(String strString)
        {
            try
            {
                // The writer is not disposed, because disposing a StreamWriter would also close
                // the pipe it wraps.
                StreamWriter outStream = new StreamWriter(writePipeClient);
                outStream.Write(strString);
                // Each message ends with a single NUL character, which the server uses to split
                // messages.
                outStream.Write('\x00'); // Delimiter
                outStream.Flush();
            }
            catch (Exception)
            {
            }
        }
    }
}
