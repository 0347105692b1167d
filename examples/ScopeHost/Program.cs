/*
 * Runs a command-line host that picks one of four modes from its first argument. "extract" prints
 * the two paths that OscilloScopeManager.ExtractScopeFile fills in. "open" shows an offline scope
 * frame for a file. "online" embeds an online frame in a new WPF window. "blackbox" opens a
 * blackbox frame on generated sample data. In the three window modes a WPF Application is created
 * first, and its message loop runs only while a frame is up.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using CyleMex.Blackbox;
using CyleMex.Blackbox.Models;
using CyleMex.OscilloScope;
using CyleMex.Stubs;

namespace CyleMex.Examples
{
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            // With no arguments the switch sees an empty string, which matches no case and prints
            // the usage text.
            switch (args.Length > 0 ? args[0] : "")
            {
                case "extract":
                    string scopePath = null, paramPath = null;
                    // Both paths start as null and are filled through ref. Each is printed on its
                    // own line, and a null path prints as an empty line.
                    OscilloScopeManager.ExtractScopeFile(args[1], ref scopePath, ref paramPath);
                    Console.WriteLine(scopePath);
                    Console.WriteLine(paramPath);
                    break;
                case "open":
                    // The optional connect and postfix arguments default to an empty string when
                    // they are not given.
                    Open(args[1], args.Length > 2 ? args[2] : "", args.Length > 3 ? args[3] : "");
                    break;
                case "online":
                    Online();
                    break;
                case "blackbox":
                    OpenBlackbox();
                    break;
                default:
                    Console.WriteLine("usage: ScopeHost extract FILE.opz | open FILE [CONNECT] [POSTFIX] | online | blackbox");
                    break;
            }
        }

        private static void Open(string file, string connect, string postfix)
        {
            var application = new Application();
            // A zero handle means the frame failed to open, so Run is skipped and Main returns at
            // once.
            if (OscilloScopeManager.OpenOfflineFrame(IntPtr.Zero, file, connect, postfix, IntPtr.Zero) != IntPtr.Zero)
            {
                application.Run();
            }
        }

        private static void Online()
        {
            var application = new Application();
            var window = new Window { Title = "ScopeHost", Width = 1280, Height = 800 };
            // EnsureHandle creates the native window before it is shown, so the online frame has a
            // real parent handle; Run(window) shows the window afterwards.
            IntPtr parent = new WindowInteropHelper(window).EnsureHandle();
            // The frame is placed at 0,0 at 1260x760, which is 20 pixels narrower and 40 pixels
            // shorter than the 1280x800 window.
            OscilloScopeManager.OpenOnlineFrame(parent, 0, 0, 1260, 760, new DriveStandIn());
            application.Run(window);
        }

        private static void OpenBlackbox()
        {
            var application = new Application();
            var samples = Enumerable.Range(0, 1000);
            // Builds four series of 1000 samples: the index, a sine with amplitude 1000 and a
            // period of 200 samples, a sawtooth from -1000 to 990 in steps of 10, and a two-bit
            // pattern. Because << binds tighter than |, bit 0 flips every 50 samples and bit 1
            // every 125; for example, i=130 gives 0 | 1<<1 = 2.
            int[][] dataSet =
            {
                samples.ToArray(),
                samples.Select(i => (int)(1000 * Math.Sin(i * Math.PI / 100))).ToArray(),
                samples.Select(i => i % 200 * 10 - 1000).ToArray(),
                samples.Select(i => i / 50 % 2 | i / 125 % 2 << 1).ToArray()
            };
            var data = new BlackboxItem(1, 0, 0, 3, 0, 1, 500, 0, 50, dataSet, "Stop when full", "Level", "Speed", "Rising");
            var analog = new[] { new ChannelSource(1, "Speed", false, false), new ChannelSource(2, "Current", false, false) };
            var digital = new[] { new ChannelSource(3, "DI", true, false) };
            if (BlackboxManager.OpenFrame(IntPtr.Zero, data, 2, analog, 2, digital) != IntPtr.Zero)
            {
                application.Run();
            }
        }
    }
}
