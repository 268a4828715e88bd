// Stand-in for Mono.Android's core types: Android.Content.Context, Android.App.Activity (with the activity stack,
// lifecycle callbacks and results), Android.App.Application, Android.App.Instrumentation, Android.OS.Bundle.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;

namespace Android.OS
{
    public interface IParcelable { }

    /// <summary>
    /// Empty here: nothing can be stored in or read from it, unlike Android's key-value Bundle.
    /// </summary>
    public class Bundle
    {
    }
}

namespace Android.Content
{
    public class Context
    {
        public virtual PackageManager PackageManager => new PackageManager();
        public virtual string PackageName => Stubs.AndroidPackage.Current.PackageName;
        public virtual ApplicationInfo ApplicationInfo => new ApplicationInfo { PackageName = PackageName };
        public virtual Resources Resources => Resources.System;
        public virtual ContentResolver ContentResolver => new ContentResolver();
        public string GetString(int resId) => Resources.GetString(resId);
        public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => SharedPreferences.Open(name);

        /// <summary>An intent naming an activity type starts it; any other intent is shown on the screen.</summary>
        public virtual void StartActivity(Intent intent) => Android.App.Activity.Launch(intent, null, -1);
    }

    public enum FileCreationMode { Private = 0, WorldReadable = 1, WorldWriteable = 2, Append = 32768 }
}

namespace Android.App
{
    public enum Result { Canceled = 0, FirstUser = 1, Ok = -1 }

    public class Activity : Context
    {
        /// <summary>The started activities, the top one last.</summary>
        public static readonly List<Activity> Started = new List<Activity>();

        private Activity _oCaller;
        private int _iRequestCode = -1;
        private Result _eResult = Result.Canceled;
        private Intent _oResultData;
        private bool _bPaused = true;

        public Intent Intent { get; set; }
        public bool IsFinishing { get; private set; }

        protected virtual void OnCreate(Bundle savedInstanceState) => Application.Dispatch(c => c.OnActivityCreated(this, savedInstanceState));
        protected virtual void OnStart() => Application.Dispatch(c => c.OnActivityStarted(this));
        protected virtual void OnResume() { _bPaused = false; Application.Dispatch(c => c.OnActivityResumed(this)); }
        protected virtual void OnPause() { _bPaused = true; Application.Dispatch(c => c.OnActivityPaused(this)); }
        protected virtual void OnStop() => Application.Dispatch(c => c.OnActivityStopped(this));
        protected virtual void OnDestroy() => Application.Dispatch(c => c.OnActivityDestroyed(this));
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }

        public virtual void StartActivityForResult(Intent intent, int requestCode) => Launch(intent, this, requestCode);

        public void SetResult(Result resultCode) => SetResult(resultCode, null);
        public void SetResult(Result resultCode, Intent data)
        {
            _eResult = resultCode;
            _oResultData = data;
        }

        /// <summary>Closes the activity; a caller waiting for a result gets it, then the activity below resumes.</summary>
        public virtual void Finish()
        {
            // Everything down to OnDestroy runs before Finish returns, whereas on Android finish
            // only asks for the close and the callbacks follow later.
            if (IsFinishing)
                return;
            IsFinishing = true;
            if (!_bPaused)
                OnPause();
            Started.Remove(this);
            if (_oCaller != null && _iRequestCode >= 0)
                _oCaller.OnActivityResult(_iRequestCode, _eResult, _oResultData);
            if (Started.Count > 0 && Started[Started.Count - 1]._bPaused)
                Started[Started.Count - 1].OnResume();
            // When Finish is called from OnCreate, OnStop still runs here before OnDestroy,
            // whereas Android then calls only onDestroy.
            OnStop();
            OnDestroy();
        }

        internal static Activity Launch(Intent intent, Activity caller, int requestCode)
        {
            if (intent.ComponentType == null)
            {
                ShowOtherApp(intent.Describe());
                return null;
            }
            Activity oActivity = (Activity)System.Activator.CreateInstance(intent.ComponentType);
            oActivity.Intent = intent;
            oActivity._oCaller = caller;
            oActivity._iRequestCode = requestCode;
            // The caller is only paused here and never stopped, while Android stops an activity
            // that the new one covers fully.
            Cover();
            Started.Add(oActivity);
            Instrumentation oInstrumentation = new Instrumentation();
            oInstrumentation.CallActivityOnCreate(oActivity, null);
            if (!oActivity.IsFinishing)
            {
                oInstrumentation.CallActivityOnStart(oActivity);
                oInstrumentation.CallActivityOnResume(oActivity);
            }
            return oActivity;
        }

        /// <summary>Another app's screen (share, chooser, viewer, mail, link) covers the top activity; as the device only
        /// shows it, the user leaves it at once: the activity pauses and resumes after the current work, as on Android.</summary>
        internal static void ShowOtherApp(string sLine)
        {
            Stubs.StandInDevice.Show(sLine);
            Stubs.StandInDevice.Post(() => Cover()());
        }

        /// <summary>Pauses the top activity while another app's screen covers it; the returned action resumes it.</summary>
        internal static Action Cover()
        {
            Activity oTop = Started.Count > 0 ? Started[Started.Count - 1] : null;
            if (oTop == null || oTop._bPaused)
                return () => { };
            oTop.OnPause();
            return () => { if (oTop._bPaused && Started.Contains(oTop)) oTop.OnResume(); };
        }

        internal void CallOnCreate(Bundle b) => OnCreate(b);
        internal void CallOnStart() => OnStart();
        internal void CallOnResume() => OnResume();
    }

    /// <summary>Starts applications and activities the way the system does.</summary>
    public class Instrumentation
    {
        public virtual void CallActivityOnCreate(Activity activity, Bundle icicle) => activity.CallOnCreate(icicle);
        public virtual void CallActivityOnStart(Activity activity) => activity.CallOnStart();
        public virtual void CallActivityOnResume(Activity activity) => activity.CallOnResume();
        /// <summary>Creates the activity named by the intent and runs it up to resumed.</summary>
        public virtual Activity StartActivitySync(Intent intent) => Activity.Launch(intent, null, -1);
    }

    public class Application : Context
    {
        private static readonly List<IActivityLifecycleCallbacks> _lstCallbacks = new List<IActivityLifecycleCallbacks>();

        public static Context Context { get; protected set; }

        public Application() { Context = this; }
        public Application(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) { Context = this; }

        public virtual void OnCreate() { }
        public virtual void OnTerminate() { }

        public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) { lock (_lstCallbacks) _lstCallbacks.Add(callback); }
        public void UnregisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) { lock (_lstCallbacks) _lstCallbacks.Remove(callback); }

        internal static void Dispatch(Action<IActivityLifecycleCallbacks> a)
        {
            IActivityLifecycleCallbacks[] arr;
            lock (_lstCallbacks) arr = _lstCallbacks.ToArray();
            foreach (IActivityLifecycleCallbacks c in arr)
                a(c);
        }

        public interface IActivityLifecycleCallbacks
        {
            void OnActivityCreated(Activity activity, Bundle savedInstanceState);
            void OnActivityDestroyed(Activity activity);
            void OnActivityPaused(Activity activity);
            void OnActivityResumed(Activity activity);
            void OnActivitySaveInstanceState(Activity activity, Bundle outState);
            void OnActivityStarted(Activity activity);
            void OnActivityStopped(Activity activity);
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly)]
    public sealed class ApplicationAttribute : Attribute
    {
        public bool Debuggable { get; set; }
    }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1, TransferGlobalRef = 2 }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.Property)]
    public sealed class GeneratedEnumAttribute : Attribute { }

    public static class ResourceIdManager
    {
        public static void UpdateIdValues() { }
    }
}

namespace Android
{
    /// <summary>The root namespace (the app only imports it).</summary>
    public static class Manifest { }
}
