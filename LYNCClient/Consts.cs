/*
 * Holds the two pipe names Communicator connects to and a Boolean setting.
 */
using System;

namespace LYNCClient
{
    public class Consts
    {
        public const String ReadPipeName = "MyLyncReceive";
        public const String WritePipeName = "MyLyncSend";
        public const Boolean invisibleSetting = true;

    }
}
