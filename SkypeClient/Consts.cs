/*
 * Names of the two pipes, receive and send, plus a flag.
 */
namespace SkypeClient
{
    public class Consts
    {
        public const string ReadPipeName = "MySkypeReceive";
        public const string WritePipeName = "MySkypeSend";
        public const bool invisibleSetting = true;
    }
}
