// Stand-in for the management (CTI) application that starts the helpers, which can't run here.
// `CtiServer lync` or `CtiServer skype` creates the two pipe servers under the names in that helper's
// Consts, waits for the helper, prints each NUL-ended string that arrives on a line of its own, sends
// each line typed on its standard input followed by a newline, and closes both pipes when its input ends.
using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;

namespace CtiServer
{
    static class Program
    {
        static int Main(string[] args)
        {
            bool lync = args.Length == 1 && args[0] == "lync";
            if (!lync && !(args.Length == 1 && args[0] == "skype"))
            {
                Console.Error.WriteLine("usage: CtiServer lync|skype");
                return 2;
            }
            // The helper reads from its ReadPipeName, so the server writes to it.
            var toHelper = new NamedPipeServerStream(lync ? LYNCClient.Consts.ReadPipeName : SkypeClient.Consts.ReadPipeName);
            var fromHelper = new NamedPipeServerStream(lync ? LYNCClient.Consts.WritePipeName : SkypeClient.Consts.WritePipeName);
            Console.WriteLine("Waiting for the helper...");
            toHelper.WaitForConnection();
            fromHelper.WaitForConnection();
            Console.WriteLine("Helper connected.");

            var reader = new Thread(() => printStatus(fromHelper)) { IsBackground = true };
            reader.Start();

            var writer = new StreamWriter(toHelper) { AutoFlush = true };
            String line;
            while ((line = Console.In.ReadLine()) != null)
            {
                try
                {
                    writer.Write(line + "\n");
                }
                catch (IOException)
                {
                    break;
                }
            }
            // The helper closes its ends when its command pipe closes, which ends the reader.
            toHelper.Close();
            reader.Join(10000);
            fromHelper.Close();
            return 0;
        }

        private static void printStatus(Stream fromHelper)
        {
            var reader = new StreamReader(fromHelper, Encoding.UTF8);
            var status = new StringBuilder();
            int c;
            while ((c = reader.Read()) != -1)
            {
                if (c == 0)
                {
                    Console.WriteLine(status);
                    status.Clear();
                }
                else
                {
                    status.Append((char)c);
                }
            }
            Console.WriteLine("Helper disconnected.");
        }
    }
}
