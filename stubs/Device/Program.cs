// Stand-in for the phone (Device): the console that shows the app's screen and takes the user's
// taps, typing and other actions from the terminal.
using System;
using System.Linq;
using System.Threading;

namespace Device
{
    public static class Program
    {
        private const string Help = @"commands:
  tap N | tap TEXT          tap an element by number or by its text
  type N TEXT               type into an entry and press the keyboard's Done key
  pick N VALUE              choose in a picker (or: swipe N left|right, or down to refresh)
  back                      press the back button
  camera FOLDER             film the images of a folder
  link URI                  open a link, e.g. wrapper://login?token=...&testType=CALE
  intent ACTION KEY=VALUE   start the app with an intent and string extras
  push TITLE | BODY         deliver a push message
  show | help | quit";

        /// <summary>
        /// The phone opens the app from the launcher, or, given "link URI" or "intent ACTION
        /// KEY=VALUE..." as arguments, as the other app that starts it with that intent does.
        /// </summary>
        public static int Main(string[] args)
        {
            var phone = new Phone();
            // What the app hands to another app (a partner app's activity, a web address) is shown.
            Android.App.ActivityHost.ExternalIntent += (_, intent) => Console.WriteLine("(to another app: " + intent + " " + intent.Extras?.GetString("json") + ")");
            if (args.Length >= 2 && args[0] == "link")
                phone.Start(Phone.LinkIntent(args[1]));
            else if (args.Length >= 2 && args[0] == "intent")
                phone.Start(Phone.ExtrasIntent(args[1], Extras(args.Skip(2))));
            else
                phone.Start(typeof(Ralvolix.Droid.Setup).Assembly);
            Console.WriteLine(Help);
            var shown = string.Empty;
            // The console is not redrawn as the app changes, the way a phone's screen is. A timer
            // reads the screen every 500 ms and prints it only when its text differs, so a state
            // that lasts less than that may never be shown.
            var refresh = new Timer(_ =>
            {
                var screen = phone.Screen();
                if (screen == shown)
                    return;
                shown = screen;
                Console.WriteLine();
                Console.WriteLine(screen);
                Console.Write("> ");
            }, null, 500, 500);

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                    continue;
                var rest = line.Trim().Substring(words[0].Length).Trim();
                var ok = true;
                switch (words[0].ToLowerInvariant())
                {
                    case "quit":
                        return 0;
                    case "help":
                        Console.WriteLine(Help);
                        break;
                    case "show":
                        shown = string.Empty;
                        break;
                    case "tap":
                        ok = phone.Tap(rest);
                        break;
                    case "type" when words.Length == 3:
                        ok = phone.Type(words[1], words[2]);
                        break;
                    case "pick" when words.Length == 3:
                    case "swipe" when words.Length == 3:
                        ok = phone.Pick(words[1], words[2]);
                        break;
                    case "back":
                        phone.Back();
                        break;
                    case "camera":
                        phone.CameraFolder(rest);
                        break;
                    case "push":
                        var message = rest.Split('|', 2);
                        ok = phone.Push(message[0].Trim(), message.Length > 1 ? message[1].Trim() : string.Empty);
                        break;
                    case "link":
                        phone.OpenLink(rest);
                        break;
                    case "intent" when words.Length >= 2:
                        // Only KEY=VALUE words become extras, each split at its first = and each a
                        // string, whereas an Android intent can also carry numbers, booleans and
                        // other types.
                        phone.SendIntent(words[1], Extras(rest.Split(' ').Skip(1)));
                        break;
                    default:
                        ok = false;
                        break;
                }
                if (!ok)
                    Console.WriteLine("? " + line + " (help lists the commands)");
            }
            return 0;
        }

        private static (string, string)[] Extras(System.Collections.Generic.IEnumerable<string> words) =>
            words.Select(p => p.Split('=', 2)).Where(p => p.Length == 2).Select(p => (p[0], p[1])).ToArray();
    }
}
