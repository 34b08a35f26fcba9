// Stand-in for the Android device: runs the app here as a text screen. Start the stand-in server
// first, then e.g.  dotnet run --project stubs/Host -- --settings /tmp/dorrelin.json
using System;
using System.Threading;

namespace DorreLin.Host
{
    public static class Program
    {
        const string Help = @"steps:
  tap NAME|TEXT            tap a control by its [name] or shown text
  doubletap NAME           double tap an image view
  type NAME|TEXT = VALUE   type into an entry
  complete NAME|TEXT       press Done on an entry's keyboard
  pick PICKER = ITEM       choose in a picker;  pick ITEM  in an open action sheet
  answer BUTTON            answer the open alert
  toggle TEXT              flip the switch of a setting
  swipe up|down|left|right swipe on the shown image view
  drag DIRECTION, release  drag on the live image (left, up, right-down ...), let go
  pantap X Y, pandoubletap X Y   tap the panorama at X,Y (0 to 1)
  back, sleep, resume, rotate
  push TITLE | MESSAGE     a push message arrives;  token TOKEN  a new push token
  notifications allow|deny   the device's permission for notifications
  opennotification         the app is opened from a notification
  wait SECONDS, screen, log, help, quit";

        public static int Main(string[] args)
        {
            for (int i = 0; i < args.Length - 1; i++)
            {
                if (args[i] == "--settings")
                    HostStoreSettings.FilePath = args[i + 1];
            }

            var host = new AppHost();
            host.Start();
            Thread.Sleep(500);
            Console.WriteLine(host.Screen());
            Console.WriteLine("(type help for the steps)");

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line == "quit")
                    break;
                if (line == "help")
                {
                    Console.WriteLine(Help);
                    continue;
                }
                string said = line == "screen" ? null : host.Do(line);
                if (said != null)
                    Console.WriteLine(said);
                Thread.Sleep(700);
                Console.WriteLine(host.Screen());
            }
            host.Stop();
            Thread.Sleep(300);
            return 0;
        }
    }
}
