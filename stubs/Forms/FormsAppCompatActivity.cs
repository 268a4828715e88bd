// Stand-in for Xamarin.Forms.Platform.Android's FormsAppCompatActivity: LoadApplication puts the Forms app on the
// stand-in device's screen; the activity's start, pause and resume reach the app as Start, Sleep and Resume, and the
// shown pages as Disappearing and Appearing.
using Android.OS;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        public static int TabLayoutResource { get; set; }
        public static int ToolbarResource { get; set; }

        Application _application;
        bool _bStarted, _bSlept;

        protected void LoadApplication(Application application)
        {
            _application = application;
            Application.Current = application;
            // Android starts the activity after OnCreate, then shows the page; a caller that only runs OnCreate
            // still gets a started app on the screen.
            Stubs.StandInDevice.Post(Start);
        }

        void Start()
        {
            if (_bStarted || _application == null) return;
            _bStarted = true;
            _application.SendStart();
            Stubs.StandInDevice.ShowApp(_application);
        }

        protected override void OnStart()
        {
            base.OnStart();
            Start();
        }

        protected override void OnPause()
        {
            base.OnPause();
            if (_application == null) return;
            // AppCompat's default (SendDisappearingEventOnPause, SendAppearingEventOnResume)
            Stubs.StandInDevice.SendShownPages(false);
            _bSlept = true;
            _application.SendSleep();
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (!_bSlept) return;
            _bSlept = false;
            _application.SendResume();
            Stubs.StandInDevice.SendShownPages(true);
        }
    }
}
