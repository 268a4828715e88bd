// Stand-in for the Android device itself: its folder on this machine, the events it shows
// (toasts, shares, opened links, flashlight, review requests) and the user's answers to file and photo requests.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Stubs
{
    public static partial class StandInDevice
    {
        /// <summary>The device folder on this machine: STANDIN_DEVICE_DIR, else ~/.zaehler-device.</summary>
        public static string Folder
        {
            get
            {
                string s = System.Environment.GetEnvironmentVariable("STANDIN_DEVICE_DIR");
                if (string.IsNullOrEmpty(s))
                    s = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile), ".zaehler-device");
                return s;
            }
        }

        /// <summary>A folder below the device folder, created when missing.</summary>
        public static string PathOf(string sSubFolder)
        {
            string s = Path.Combine(Folder, sSubFolder);
            Directory.CreateDirectory(s);
            return s;
        }

        /// <summary>Shows an event line on the screen as it happens (toast, share, link, ...).</summary>
        public static void Show(string sLine)
        {
            Console.WriteLine(sLine);
        }

        /// <summary>Asks the user for a path ("file" or "photo"); null when the user cancels.</summary>
        public static Task<string> Request(string sKind, string sPrompt)
        {
            return Task.FromResult<string>(null);
        }
    }
}
