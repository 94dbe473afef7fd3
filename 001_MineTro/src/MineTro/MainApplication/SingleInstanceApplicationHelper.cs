using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;

namespace MineTro.MainApplication
{
    /// <summary>
    /// Keeps the program to one process per user: a later start hands its arguments to the first
    /// one, which passes them to ArgsSend, and then ends.
    /// </summary>
    public static class SingleInstanceApplicationHelper
    {
        private static readonly string ChannelName = "MineTro.SingleInstance." + Environment.UserName;
        private static Mutex instanceMutex;

        /// <summary>
        /// Called on a background thread with the arguments of each later start.
        /// </summary>
        public static Action<string[]> ArgsSend { get; set; }

        /// <summary>
        /// True for the first process, which then listens for later starts; a later process sends its
        /// arguments to the first and gets false.
        /// </summary>
        public static bool IsFirstInstance(string[] args)
        {
            bool createdNew;
            instanceMutex = new Mutex(true, ChannelName, out createdNew);
            if (!createdNew)
            {
                SendArgs(args);
                return false;
            }
            Thread listener = new Thread(Listen) { IsBackground = true, Name = "SingleInstanceListener" };
            listener.Start();
            return true;
        }

        private static void SendArgs(string[] args)
        {
            using (var pipe = new NamedPipeClientStream(".", ChannelName, PipeDirection.Out))
            {
                pipe.Connect(5000);
                using (var writer = new StreamWriter(pipe))
                {
                    foreach (string arg in args)
                        writer.WriteLine(arg);
                }
            }
        }

        private static void Listen()
        {
            while (true)
            {
                using (var pipe = new NamedPipeServerStream(ChannelName, PipeDirection.In))
                {
                    pipe.WaitForConnection();
                    var args = new System.Collections.Generic.List<string>();
                    using (var reader = new StreamReader(pipe))
                    {
                        string line;
                        while ((line = reader.ReadLine()) != null)
                            args.Add(line);
                    }
                    if (ArgsSend != null)
                        ArgsSend(args.ToArray());
                }
            }
        }
    }
}
