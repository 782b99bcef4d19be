// Entry point of the lecture server stand-in: --port N --data DIR; runs until stdin closes or Ctrl+C.
using System;
using System.Threading;

namespace LectureServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 0;
            string data = null;
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--port") port = int.Parse(args[++i]);
                else if (args[i] == "--data") data = args[++i];
            }
            using (var server = new Server(data))
            {
                port = server.Start(port);
                Console.WriteLine("listening on 127.0.0.1:" + port);
                var done = new ManualResetEventSlim();
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; done.Set(); };
                new Thread(() => { while (Console.In.ReadLine() != null) { } done.Set(); }) { IsBackground = true }.Start();
                done.Wait();
            }
            return 0;
        }
    }
}
