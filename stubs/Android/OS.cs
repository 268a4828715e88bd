// Stand-in for Mono.Android's Android.OS (Build, Environment folders under the device folder), Android.Net.Uri,
// Android.Provider, AndroidX.Core.Content.FileProvider, Java.IO.File, Java.Lang exceptions and Java.Net.
using System;
using System.IO;
using System.Linq;

namespace Android.OS
{
    public enum BuildVersionCodes { Kitkat = 19, N = 24, Nougat = 24, R = 30 }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// Fixed at R (30), whatever the host; Android reports the device's API level.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.R;
        }
    }

    /// <summary>External storage is the folder "sdcard" of the device folder.</summary>
    public static class Environment
    {
        public const string DirectoryDocuments = "Documents";
        public const string DirectoryDownloads = "Download";

        public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(Stubs.StandInDevice.PathOf("sdcard"));

        public static Java.IO.File GetExternalStoragePublicDirectory(string type) =>
            new Java.IO.File(Stubs.StandInDevice.PathOf(Path.Combine("sdcard", type)));
    }
}

namespace Android.Net
{
    public class Uri : Android.OS.IParcelable
    {
        private readonly string _sUri;

        private Uri(string s) { _sUri = s; }

        public string Scheme => _sUri.IndexOf(':') > 0 ? _sUri.Substring(0, _sUri.IndexOf(':')) : null;

        public string Authority
        {
            get
            {
                string s = Hierarchy();
                return s == null ? null : s.Substring(0, s.IndexOf('/') < 0 ? s.Length : s.IndexOf('/'));
            }
        }

        public string Path
        {
            get
            {
                string s = Hierarchy();
                // For a URI without "//", such as "mailto:x", this gives everything after the
                // scheme's colon, unlike Android, which returns null for the path of an opaque
                // URI.
                s = s == null ? _sUri.Substring(_sUri.IndexOf(':') + 1) : s.IndexOf('/') < 0 ? "" : s.Substring(s.IndexOf('/'));
                s = s.Split('?', '#')[0];
                return global::System.Uri.UnescapeDataString(s);
            }
        }

        /// <summary>The part after "scheme://", or null without "//".</summary>
        private string Hierarchy()
        {
            int i = _sUri.IndexOf("://", StringComparison.Ordinal);
            return i < 0 ? null : _sUri.Substring(i + 3);
        }

        public static Uri Parse(string uriString) => new Uri(uriString);

        public static Uri FromFile(Java.IO.File file) => new Uri("file://" + Encode(file.AbsolutePath));

        internal static string Encode(string sPath) => string.Join("/", sPath.Split('/').Select(global::System.Uri.EscapeDataString));

        public override string ToString() => _sUri;
    }
}

namespace AndroidX.Core.Content
{
    public class FileProvider
    {
        /// <summary>content://&lt;authority&gt;&lt;absolute path&gt;: the Uri's Path is the file's path.</summary>
        public static Android.Net.Uri GetUriForFile(Android.Content.Context context, string authority, Java.IO.File file) =>
            Android.Net.Uri.Parse("content://" + authority + Android.Net.Uri.Encode(file.AbsolutePath));
    }
}

namespace Android.Provider
{
    public static class DocumentsContract
    {
        public static bool IsDocumentUri(Android.Content.Context context, Android.Net.Uri uri) =>
            uri != null && uri.Scheme == "content" && uri.Path.Split('/').Contains("document");

        public static string GetDocumentId(Android.Net.Uri uri)
        {
            string[] parts = uri.Path.Split('/');
            int i = Array.IndexOf(parts, "document");
            return i >= 0 && i + 1 < parts.Length ? parts[i + 1] : throw new ArgumentException("Invalid URI: " + uri);
        }
    }

    public static class MediaStore
    {
        public static class MediaColumns
        {
            public const string DisplayName = "_display_name";
        }

        public static class Images { public static class Media { public static Android.Net.Uri ExternalContentUri => Android.Net.Uri.Parse("content://media/external/images/media"); } }
        public static class Video { public static class Media { public static Android.Net.Uri ExternalContentUri => Android.Net.Uri.Parse("content://media/external/video/media"); } }
        public static class Audio { public static class Media { public static Android.Net.Uri ExternalContentUri => Android.Net.Uri.Parse("content://media/external/audio/media"); } }
    }
}

namespace Java.IO
{
    public class File
    {
        private readonly string _sPath;

        public File(string pathname) { _sPath = pathname; }

        /// <summary>
        /// Path.GetFullPath also folds "." and ".." segments, which Java's getAbsolutePath leaves
        /// in place.
        /// </summary>
        public string AbsolutePath => Path.GetFullPath(_sPath);

        public override string ToString() => _sPath;
    }
}

namespace Java.Lang
{
    public class Throwable : System.Exception
    {
        public Throwable() { }
        public Throwable(string message) : base(message) { }
        public void PrintStackTrace() => Console.Error.WriteLine(ToString());
    }

    public class Exception : Throwable
    {
        public Exception() { }
        public Exception(string message) : base(message) { }
    }

    public class RuntimeException : Exception
    {
        public RuntimeException() { }
        public RuntimeException(string message) : base(message) { }
    }
}

namespace Java.Net
{
    /// <summary>Only imported by the app.</summary>
    public class URI { }
}

namespace Android.Text
{
    [Flags]
    public enum InputTypes { ClassNumber = 2, NumberFlagSigned = 4096, NumberFlagDecimal = 8192 }

    public static class TextUtils
    {
        public sealed class TruncateAt
        {
            public static readonly TruncateAt End = new TruncateAt();
        }
    }
}

namespace Android.Text.Format
{
    /// <summary>Only imported by the app.</summary>
    public class DateUtils { }
}
