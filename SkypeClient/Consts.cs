namespace SkypeClient
{
    /// <summary>
    /// Must match the literal pipe names used in Communicator.createChannel.
    /// </summary>
    public class Consts
    {
        public const string ReadPipeName = "MySkypeReceive";
        public const string WritePipeName = "MySkypeSend";
        public const bool invisibleSetting = true;
    }
}
