// Stand-in for the fire-detection server: starts it from the command line, e.g.
//   dotnet run --project stubs/FdsServer -- --port 5000 --lines 3 --alarm 1 --error 2
// and runs until Enter is pressed or the process is stopped.
using System;
using System.Threading;

namespace FdsServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            ServerOptions options;
            try
            {
                options = ServerOptions.Parse(args);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                Console.Error.WriteLine("usage: FdsServer [--port P] [--lines N] [--name NAME] [--userlevel L] [--refuse] [--alarm LINE] [--error LINE] [--no-panorama LINE] [--viscam LINE] [--other-manual LINE] [--setup LINE]");
                return 2;
            }

            var server = new Server(options);
            server.Log += message => Console.WriteLine(DateTime.Now.ToString("HH:mm:ss ") + message);
            server.Start();

            // Without a console to read, it serves until the process is stopped.
            if (Console.IsInputRedirected && Console.In.Peek() < 0)
                Thread.Sleep(Timeout.Infinite);
            Console.ReadLine();
            server.Stop();
            return 0;
        }
    }
}
