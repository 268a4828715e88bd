// Stand-in for Mono.Android's Android.Content.Res.Resources and Android.Util.DisplayMetrics: string ids answered
// from the app's Resource class and its embedded Resources/values/*.xml, package name/version from its embedded
// AndroidManifest.xml, display metrics of a fixed screen.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;

namespace Android.Content.Res
{
    public class Resources
    {
        /// <summary>
        /// Here it answers the app's own strings and identifiers, whereas Android's system
        /// Resources cannot see application resources.
        /// </summary>
        public static Resources System { get; } = new Resources();

        public Android.Util.DisplayMetrics DisplayMetrics => new Android.Util.DisplayMetrics();

        /// <summary>
        /// defPackage is ignored and a qualified name such as "package:type/entry" is not
        /// understood, unlike Android, which accepts both.
        /// </summary>
        public int GetIdentifier(string name, string defType, string defPackage)
        {
            Type t = Stubs.AndroidPackage.Current.ResourceClass(defType);
            FieldInfo f = t?.GetField(name.Replace('.', '_'), BindingFlags.Public | BindingFlags.Static);
            return f != null && f.FieldType == typeof(int) ? (int)f.GetValue(null) : 0;
        }

        public string GetString(int id)
        {
            string s = Stubs.AndroidPackage.Current.GetString(id);
            if (s == null)
                throw new NotFoundException("String resource ID #0x" + id.ToString("x"));
            return s;
        }

        public class NotFoundException : Java.Lang.RuntimeException
        {
            public NotFoundException() { }
            public NotFoundException(string message) : base(message) { }
        }
    }
}

namespace Android.Util
{
    public class DisplayMetrics
    {
        public int WidthPixels { get; set; } = Stubs.StandInScreen.WidthPixels;
        public int HeightPixels { get; set; } = Stubs.StandInScreen.HeightPixels;
        public float Density { get; set; } = Stubs.StandInScreen.Density;
    }
}

namespace Stubs
{
    /// <summary>The stand-in device's screen, shared by Resources.DisplayMetrics and the device.</summary>
    public static class StandInScreen
    {
        public static int WidthPixels { get; set; } = 1080;
        public static int HeightPixels { get; set; } = 1920;
        public static float Density { get; set; } = 3f;
    }

    /// <summary>The installed app: its assembly, manifest, Resource class and string values.</summary>
    internal class AndroidPackage
    {
        private static readonly Dictionary<Assembly, AndroidPackage> _dicByAssembly = new Dictionary<Assembly, AndroidPackage>();
        private const string ANDROID_NS = "{http://schemas.android.com/apk/res/android}";

        private readonly Assembly _oAssembly;
        private readonly Type _tResource;
        private readonly Dictionary<string, string> _dicStrings = new Dictionary<string, string>();
        private Dictionary<int, string> _dicStringIds;

        public string PackageName { get; }
        public string VersionName { get; }

        /// <summary>The app: the assembly of the Application instance, else a loaded assembly with a manifest.</summary>
        public static AndroidPackage Current
        {
            get
            {
                Assembly a = Android.App.Application.Context?.GetType().Assembly;
                if (a == null || a == typeof(AndroidPackage).Assembly)
                    a = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(x => !x.IsDynamic && x.GetManifestResourceNames().Contains("AndroidManifest.xml"))
                        ?? Assembly.GetEntryAssembly();
                lock (_dicByAssembly)
                {
                    if (!_dicByAssembly.TryGetValue(a, out AndroidPackage o))
                        _dicByAssembly[a] = o = new AndroidPackage(a);
                    return o;
                }
            }
        }

        private AndroidPackage(Assembly a)
        {
            _oAssembly = a;
            XElement xManifest = Load("AndroidManifest.xml")?.Root;
            PackageName = (string)xManifest?.Attribute("package") ?? a.GetName().Name.ToLowerInvariant();
            VersionName = (string)xManifest?.Attribute(ANDROID_NS + "versionName") ?? a.GetName().Version?.ToString();
            Type[] types;
            try { types = a.GetTypes(); }
            catch (ReflectionTypeLoadException ex) { types = ex.Types.Where(t => t != null).ToArray(); }
            _tResource = types.Where(t => t.Name == "Resource" && !t.IsNested).OrderBy(t => string.Equals(t.Namespace, PackageName, StringComparison.OrdinalIgnoreCase) ? 0 : 1).FirstOrDefault();
            foreach (string sName in a.GetManifestResourceNames().Where(s => s.StartsWith("Resources/values/") && s.EndsWith(".xml") && s.IndexOf('/', 17) < 0).OrderBy(s => s))
                foreach (XElement x in Load(sName).Root.Elements("string"))
                    _dicStrings.TryAdd((string)x.Attribute("name"), x.Value);
        }

        private XDocument Load(string sName)
        {
            using (Stream s = _oAssembly.GetManifestResourceStream(sName))
                return s == null ? null : XDocument.Load(s);
        }

        /// <summary>Resource+String for "string", Resource+Drawable for "drawable", ...</summary>
        public Type ResourceClass(string sDefType) =>
            string.IsNullOrEmpty(sDefType) ? null : _tResource?.GetNestedType(char.ToUpperInvariant(sDefType[0]) + sDefType.Substring(1));

        public string GetString(int id)
        {
            if (_dicStringIds == null)
            {
                Dictionary<int, string> dic = new Dictionary<int, string>();
                foreach (FieldInfo f in ResourceClass("string")?.GetFields(BindingFlags.Public | BindingFlags.Static) ?? new FieldInfo[0])
                    if (f.FieldType == typeof(int))
                        dic.TryAdd((int)f.GetValue(null), f.Name);
                _dicStringIds = dic;
            }
            return _dicStringIds.TryGetValue(id, out string sField) ? Value(sField, 0) : null;
        }

        /// <summary>The decoded text of the entry whose name, dots read as underscores, is sName.</summary>
        private string Value(string sName, int iDepth)
        {
            string sRaw;
            if (!_dicStrings.TryGetValue(sName, out sRaw))
            {
                string sKey = _dicStrings.Keys.FirstOrDefault(k => k.Replace('.', '_') == sName);
                if (sKey == null)
                    return null;
                sRaw = _dicStrings[sKey];
            }
            string sTrim = sRaw.Trim();
            if (sTrim.StartsWith("@string/") && iDepth < 10)
                return Value(sTrim.Substring(8).Replace('.', '_'), iDepth + 1);
            return Decode(sRaw);
        }

        /// <summary>Android's reading of a string value: whitespace runs outside quotes collapse to one space and are
        /// trimmed at both ends, double quotes only delimit, backslash escapes (\n \t \' \" \\ \@ \? \uXXXX).</summary>
        private static string Decode(string s)
        {
            StringBuilder sb = new StringBuilder();
            bool bQuoted = false, bSpace = false;
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c == '\\' && i + 1 < s.Length)
                {
                    if (bSpace && sb.Length > 0) sb.Append(' ');
                    bSpace = false;
                    char e = s[++i];
                    if (e == 'n') sb.Append('\n');
                    else if (e == 't') sb.Append('\t');
                    else if (e == 'u' && i + 4 < s.Length && int.TryParse(s.Substring(i + 1, 4), global::System.Globalization.NumberStyles.HexNumber, null, out int u)) { sb.Append((char)u); i += 4; }
                    else sb.Append(e);
                }
                else if (c == '"')
                    bQuoted = !bQuoted;
                else if (!bQuoted && char.IsWhiteSpace(c))
                    bSpace = true;
                else
                {
                    if (bSpace && sb.Length > 0) sb.Append(' ');
                    bSpace = false;
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }
    }
}
