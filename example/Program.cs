// Starts the app as Android does (its part only) on the stand-in device, then hands the console to the device.
using System;
using Android.App;
using Android.Content;
using Stubs;

StandInDevice.RunOnMainThread(() =>
{
    var app = new Zaehler.Droid.MainApplication(IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer);
    app.OnCreate();
    new Instrumentation().StartActivitySync(new Intent(app, typeof(Zaehler.Droid.MainActivity)));
});
StandInDevice.RunConsole(Console.In, Console.Out);
