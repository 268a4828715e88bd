// Stand-in for the Android device itself: its folder on this machine, the events it shows
// (toasts, shares, opened links, flashlight, review requests) and the user's answers to file and photo requests.
//
// The device folder is STANDIN_DEVICE_DIR, else ~/.zaehler-device, read once on the first use of this class.
// On that first use the device also points the app's own folders there, as Android gives every app its files
// folder: HOME, XDG_DOCUMENTS_DIR (SpecialFolder.Personal) and XDG_DATA_HOME (SpecialFolder.LocalApplicationData,
// the app's AppGlobal.localFolder) become <folder>/files, XDG_CONFIG_HOME <folder>/files/.config. So a test or the start
// program sets STANDIN_DEVICE_DIR (a fresh folder for a fresh device) and touches StandInDevice (e.g.
// RunOnMainThread) before any app code runs; one device folder per process.
//
// Using it (namespace Stubs):
//   StandInDevice.RunOnMainThread(() => { ... start the app as Android does ... });  runs until the app is idle
//   string s = StandInDevice.Send("tap Save");   one command as the user types it; returns the screen after it
//   StandInDevice.Screen()   the screen now;   StandInDevice.Events   every line shown so far (toasts, links, ...)
//   StandInDevice.RunConsole(Console.In, Console.Out)   the interactive loop (`help` lists the commands)
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Stubs
{
    public static partial class StandInDevice
    {
        static readonly string sFolder = FindFolder();
        static readonly List<string> lstEvents = new List<string>();

        static StandInDevice()
        {
            string sFiles = PathOf("files");
            System.Environment.SetEnvironmentVariable("HOME", sFiles);
            System.Environment.SetEnvironmentVariable("XDG_DATA_HOME", sFiles);
            System.Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", sFiles);
            System.Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", PathOf("files/.config"));
        }

        static string FindFolder()
        {
            string s = System.Environment.GetEnvironmentVariable("STANDIN_DEVICE_DIR");
            if (string.IsNullOrEmpty(s))
                s = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile), ".zaehler-device");
            return Path.GetFullPath(s);
        }

        /// <summary>The device folder on this machine: STANDIN_DEVICE_DIR, else ~/.zaehler-device.</summary>
        public static string Folder => sFolder;

        /// <summary>A folder below the device folder, created when missing.</summary>
        public static string PathOf(string sSubFolder)
        {
            string s = Path.Combine(Folder, sSubFolder);
            Directory.CreateDirectory(s);
            return s;
        }

        /// <summary>Where the screen and the event lines go (the console unless RunConsole names another writer).</summary>
        public static TextWriter Output { get; set; } = Console.Out;

        /// <summary>Every event line shown so far.</summary>
        public static IReadOnlyList<string> Events { get { lock (lstEvents) return lstEvents.ToArray(); } }

        /// <summary>Shows an event line on the screen as it happens (toast, share, link, ...).</summary>
        public static void Show(string sLine)
        {
            lock (lstEvents) lstEvents.Add(sLine);
            Output?.WriteLine("* " + sLine);
        }

        /// <summary>Asks the user for a path ("file" or "photo"); null when the user cancels. The chooser or camera is
        /// another app's screen: the top activity pauses while it waits and resumes when it is answered.</summary>
        public static Task<string> Request(string sKind, string sPrompt)
        {
            var tcs = new TaskCompletionSource<string>();
            Action resume = null;
            Post(() => resume = Android.App.Activity.Cover());
            lock (lstDialogs)
                lstDialogs.Add(new Dialog { Kind = sKind, Title = sPrompt, Answer = s => { tcs.TrySetResult(s); resume?.Invoke(); } });
            return tcs.Task;
        }

        /// <summary>Runs an action on the device's main thread, then the app's work until it is idle or waits for the user.</summary>
        public static void RunOnMainThread(Action action) => OnMain(() => { action(); RunUntilIdle(); });

        /// <summary>Carries out one command line as the user types it and returns the screen after it.</summary>
        public static string Send(string sCommand)
        {
            string sScreen = null;
            OnMain(() => { Execute(sCommand); RunUntilIdle(); sScreen = Render(); });
            return sScreen;
        }

        /// <summary>The screen as it is now.</summary>
        public static string Screen()
        {
            string sScreen = null;
            OnMain(() => sScreen = Render());
            return sScreen;
        }

        /// <summary>Reads commands line by line and prints the screen after each, until `quit` or the end of the input.</summary>
        public static void RunConsole(TextReader reader, TextWriter writer)
        {
            Output = writer;
            writer.WriteLine(Screen());
            string sLine;
            while ((sLine = reader.ReadLine()) != null)
            {
                sLine = sLine.Trim();
                if (sLine.Length == 0 || sLine.StartsWith("#"))
                    continue;
                writer.WriteLine("> " + sLine);
                if (sLine == "quit")
                    break;
                writer.WriteLine(Send(sLine));
            }
        }
    }
}
