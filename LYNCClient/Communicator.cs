/*
 * Connects a client to a local pipe server over two named pipes: one it only reads commands from
 * and one it writes to. createChannel must succeed before startReadThread or sendStringToChannel
 * is used. The read thread passes each newline-terminated line to OnReceivedCommandFromServer.
 * Once the server goes away, it closes both pipes and raises OnServerDisconnected. Outgoing
 * strings end with a trailing NUL character, and helpers find a running lync process and append
 * timestamped lines to a log file.
 */
using System;
using System.IO.Pipes;
using Microsoft.Lync.Model;
using System.IO;
using System.Diagnostics;
using System.Threading;

namespace LYNCClient
{
    public class Communicator
    {
        public event ReceivedCommandFromServer OnReceivedCommandFromServer;
        public event ServerDisconnected OnServerDisconnected;

        public delegate void ReceivedCommandFromServer(string strCommand);
        public delegate void ServerDisconnected();
        
        private NamedPipeClientStream readPipeClient;
        private NamedPipeClientStream writePipeClient;

        public Boolean createChannel()
        {
            try
            {
                // Each pipe gets up to 5000 ms to connect to the local server; a timeout or any
                // other exception makes the method return false.
                readPipeClient = new NamedPipeClientStream(Consts.ReadPipeName);
                readPipeClient.Connect(5000);

                writePipeClient = new NamedPipeClientStream(Consts.WritePipeName);
                writePipeClient.Connect(5000);

                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        public void destroyChannel()
        {
            // Each pipe is closed only if it was created and is still connected, so calling this
            // before createChannel or after a disconnect does nothing.
            if (readPipeClient != null && readPipeClient.IsConnected == true)
            {
                readPipeClient.Close();
            }
            if (writePipeClient != null && writePipeClient.IsConnected == true)
            {
                writePipeClient.Close();
            }
        }

        public Boolean arePipesActive()
        {
            Boolean areActive = false;
            if (readPipeClient != null && readPipeClient.IsConnected == true &&
                writePipeClient != null && writePipeClient.IsConnected == true)
            {
                areActive = true;
            }

            return areActive;

        }

        public void startReadThread()
        {
            // Threads are foreground by default, so this one keeps the process alive until the
            // read pipe ends.
            Thread newThread = new Thread(readThread);
            newThread.Start();
        }

        /// <summary>
        /// Runs until ReadLine returns null, which happens when the server closes its end, or until
        /// the pipe is closed or broken; listeners are invoked on this background thread.
        /// </summary>
        private void readThread(Object data)
        {
            StreamReader reader = new StreamReader(readPipeClient);

            while (true)
            {
                try
                {

                    String line = reader.ReadLine();
                    if (line == null)
                    {
                        break;
                    }

                    // A received "mute\0", for example, reaches listeners as "mute".
                    line = line.Replace("\0", String.Empty);

                    if (OnReceivedCommandFromServer != null)
                    {
                        OnReceivedCommandFromServer(line);
                    }
                }
                catch (Exception e)
                {
                    // A closed or broken pipe throws on every read, so the loop ends there as it does
                    // when the server closes its end.
                    if (!readPipeClient.IsConnected)
                    {
                        break;
                    }
                }
            }

            // Closing both pipes here makes arePipesActive report false once the server has gone.
            readPipeClient.Close();
            writePipeClient.Close();

            if (OnServerDisconnected != null)
            {
                OnServerDisconnected();
            }
        }

        public Process IsIMRunning()
        {
            try
            {
                // Only the first matching process is returned; null means none is running, and
                // exceptions reach the caller.
                Process[] processes = Process.GetProcessesByName("lync");
                if (processes.Length == 0)
                {
                    return null;
                }
                return processes[0];
            }
            catch (Exception e)
            {
                throw e;
            }

        }

        public void logger(String log)
        {
            // Appending fails if the ELVAVEL_UC_Device_Manager folder does not exist, since it is
            // never created here.
            String fileName = System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\ELVAVEL_UC_Device_Manager\" + "Lync.log";

            File.AppendAllText(fileName,
                        System.DateTime.Now.ToString() + " " + log + System.Environment.NewLine);
        }

        public void sendStringToChannel(String strString)
        {
            try
            {
                // The writer is not disposed, since disposing it would close the pipe; Flush
                // pushes the bytes out at once.
                var writeToClient = new StreamWriter(writePipeClient);
                writeToClient.Write(strString);
                // The NUL character marks the end of each message; send failures are ignored, so
                // the caller gets no error.
                writeToClient.Write('\0');
                writeToClient.Flush();
            }
            catch (Exception e)
            {
            }
        }
    }
}
