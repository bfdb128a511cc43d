// Stand-in for the Silverlight plug-in: starts RenvoLin.App with the object tag's initParams
// ("camera=1,server=stubs/DataMan/site.txt") on a UI thread that runs the dispatcher, prints what
// the player shows once a second, and raises Exit after the given number of seconds.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Threading;
using RenvoLin;

namespace Host
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Dictionary<string, string> initParams = args[0].Split(',').Select(p => p.Split('=', 2)).ToDictionary(p => p[0], p => p[1]);
            int seconds = int.Parse(args[1]);
            Trace.Listeners.Add(new ConsoleTraceListener());

            // The main thread is the UI thread.
            Dispatcher ui = Dispatcher.CurrentDispatcher;
            App app = new App();
            app.RaiseStartup(initParams);
            MediaPlayerCtrl player = (MediaPlayerCtrl)app.RootVisual;

            int elapsed = 0;
            DispatcherTimer clock = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            clock.Tick += (s, e) =>
            {
                Print(player, ++elapsed + "s");
                if (elapsed < seconds)
                    return;
                clock.Stop();
                app.RaiseExit();
                // What Exit queued for the UI thread runs before the last print.
                ui.BeginInvoke(() => { Print(player, "exit"); ui.InvokeShutdown(); });
            };
            clock.Start();
            ui.Run();
        }

        private static void Print(MediaPlayerCtrl player, string when)
        {
            Console.WriteLine("[{0}] camera: {1} | time: {2} | error: {3} | logo: {4}", when,
                player.GetValue(MediaPlayerCtrl.CameraNameProperty), player.GetValue(MediaPlayerCtrl.TimeProperty),
                player.GetValue(MediaPlayerCtrl.ErrorProperty), player.GetValue(MediaPlayerCtrl.LogoProperty));
        }
    }
}
