// Stand-in for Mono.Android's Android.Content: Intent, shared preferences kept in files under the device folder,
// ContentResolver/ContentUris (signature level) and Android.Content.PM (package info from the app's manifest).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.OS;

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags { NewTask = 0x10000000 }

    public class Intent : IParcelable
    {
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string ExtraStream = "android.intent.extra.STREAM";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraTitle = "android.intent.extra.TITLE";

        private readonly Dictionary<string, object> _dicExtras = new Dictionary<string, object>();

        internal Type ComponentType { get; private set; }

        public Intent() { }
        public Intent(string action) { Action = action; }
        /// <summary>
        /// packageContext is ignored and only the activity type is kept, whereas Android also takes
        /// the component's package from the context.
        /// </summary>
        public Intent(Context packageContext, Type type) { ComponentType = type; }

        public string Action { get; set; }
        public Android.Net.Uri Data { get; private set; }
        public string Type { get; private set; }
        public ActivityFlags Flags { get; private set; }

        public Intent SetDataAndType(Android.Net.Uri data, string type) { Data = data; Type = type; return this; }
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public Intent PutExtra(string name, string value) { _dicExtras[name] = value; return this; }
        public Intent PutExtra(string name, IParcelable value) { _dicExtras[name] = value; return this; }
        public string GetStringExtra(string name) => _dicExtras.TryGetValue(name, out object o) ? o as string : null;

        public static Intent CreateChooser(Intent target, string title)
        {
            Intent oIntent = new Intent(ActionChooser);
            oIntent._dicExtras[ExtraIntent] = target;
            oIntent._dicExtras[ExtraTitle] = title;
            return oIntent;
        }

        /// <summary>The screen line for an intent the stand-in device does not carry out.</summary>
        internal string Describe()
        {
            if (Action == ActionChooser && _dicExtras.TryGetValue(ExtraIntent, out object o) && o is Intent oTarget)
                return "share: " + _dicExtras[ExtraTitle] + " " + oTarget.Type + " " + oTarget.FilePath();
            string sKind = Action == ActionView ? "view" : Action == ActionSend ? "share" : "intent " + Action;
            return sKind + ": " + Type + " " + FilePath();
        }

        private string FilePath()
        {
            Android.Net.Uri oUri = _dicExtras.TryGetValue(ExtraStream, out object o) && o is Android.Net.Uri u ? u : Data;
            return oUri == null ? "" : oUri.Scheme == "file" || oUri.Scheme == "content" ? oUri.Path : oUri.ToString();
        }
    }

    public class ActivityNotFoundException : Java.Lang.RuntimeException
    {
        public ActivityNotFoundException() { }
        public ActivityNotFoundException(string message) : base(message) { }
    }

    public static class ContentUris
    {
        public static Android.Net.Uri WithAppendedId(Android.Net.Uri contentUri, long id) => Android.Net.Uri.Parse(contentUri + "/" + id);
    }

    /// <summary>No content providers live on the stand-in device: every query finds nothing.</summary>
    public class ContentResolver
    {
        public Android.Database.ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder) => null;
    }

    public interface ISharedPreferences
    {
        string GetString(string key, string defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);
        bool Commit();
    }

    /// <summary>One preference file as Android keeps it: shared_prefs/&lt;name&gt;.xml with &lt;map&gt;&lt;string name=".."&gt;.</summary>
    internal class SharedPreferences : ISharedPreferences, ISharedPreferencesEditor
    {
        private static readonly Dictionary<string, SharedPreferences> _dicOpen = new Dictionary<string, SharedPreferences>();
        private readonly string _sFile;
        private readonly Dictionary<string, string> _dicValues = new Dictionary<string, string>();
        private readonly Dictionary<string, string> _dicPending = new Dictionary<string, string>();

        private SharedPreferences(string sFile)
        {
            _sFile = sFile;
            if (File.Exists(sFile))
                foreach (XElement x in XDocument.Load(sFile).Root.Elements("string"))
                    _dicValues[(string)x.Attribute("name")] = x.Value;
        }

        internal static SharedPreferences Open(string sName)
        {
            string sFile = Path.Combine(Stubs.StandInDevice.PathOf("shared_prefs"), sName + ".xml");
            lock (_dicOpen)
            {
                if (!_dicOpen.TryGetValue(sFile, out SharedPreferences o))
                    _dicOpen[sFile] = o = new SharedPreferences(sFile);
                return o;
            }
        }

        public string GetString(string key, string defValue) { lock (this) return _dicValues.TryGetValue(key, out string s) ? s : defValue; }
        /// <summary>
        /// Every Edit returns the preferences object itself, so all editors share one pending set.
        /// On Android, each Edit call gives a new editor with its own changes.
        /// </summary>
        public ISharedPreferencesEditor Edit() => this;
        /// <summary>
        /// A null value is stored as null, so GetString then returns null rather than defValue, and
        /// after a reload it returns an empty string. On Android, putString with null removes the
        /// key.
        /// </summary>
        public ISharedPreferencesEditor PutString(string key, string value) { lock (this) _dicPending[key] = value; return this; }

        public bool Commit()
        {
            lock (this)
            {
                foreach (var kv in _dicPending)
                    _dicValues[kv.Key] = kv.Value;
                _dicPending.Clear();
                new XDocument(new XElement("map", _dicValues.Select(kv => new XElement("string", new XAttribute("name", kv.Key), kv.Value)))).Save(_sFile);
            }
            // Always reports true, and a failing save throws instead. Android's commit returns
            // false when the write fails.
            return true;
        }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges { Orientation = 128, ScreenSize = 1024 }

    public enum Permission { Denied = -1, Granted = 0 }

    [Flags]
    public enum PackageInfoFlags { Activities = 1 }

    public class ApplicationInfo
    {
        public string PackageName { get; set; }
    }

    public class PackageInfo
    {
        public string PackageName { get; set; }
        public string VersionName { get; set; }
    }

    /// <summary>Only the app itself is installed on the stand-in device.</summary>
    public class PackageManager
    {
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            Stubs.AndroidPackage oPackage = Stubs.AndroidPackage.Current;
            if (packageName != oPackage.PackageName)
                throw new NameNotFoundException(packageName);
            return new PackageInfo { PackageName = oPackage.PackageName, VersionName = oPackage.VersionName };
        }

        public class NameNotFoundException : Java.Lang.Exception
        {
            public NameNotFoundException() { }
            public NameNotFoundException(string name) : base(name) { }
        }
    }
}

namespace Android.Database
{
    public interface ICursor : IDisposable
    {
        bool MoveToFirst();
        string GetString(int columnIndex);
        int GetColumnIndexOrThrow(string columnName);
        void Close();
    }
}
