// Test helper: a fresh stand-in device per test. The app, the stand-ins and Xamarin.Forms are loaded into an
// AssemblyLoadContext of their own, so every test starts from MainActivity with new statics and a new device folder.
using System.Reflection;
using System.Runtime.Loader;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Zaehler.Tests;

public sealed class Phone
{
    sealed class FreshContext : AssemblyLoadContext
    {
        protected override Assembly Load(AssemblyName name)
        {
            string sPath = Path.Combine(AppContext.BaseDirectory, name.Name + ".dll");
            return File.Exists(sPath) && !name.Name.StartsWith("xunit") ? LoadFromAssemblyPath(sPath) : null;
        }
    }

    readonly Type device;
    readonly Assembly stubs;
    public readonly Assembly App;
    public readonly string Folder;
    public readonly StringWriter Output = new StringWriter();

    /// <summary>Starts the app as Android does; with purchased, the test records the full version first.</summary>
    public Phone(bool purchased = false)
    {
        Folder = Directory.CreateTempSubdirectory("device-").FullName;
        Environment.SetEnvironmentVariable("STANDIN_DEVICE_DIR", Folder);
        var context = new FreshContext();
        stubs = context.LoadFromAssemblyName(new AssemblyName("Stubs"));
        App = context.LoadFromAssemblyName(new AssemblyName("Zaehler"));
        device = stubs.GetType("Stubs.StandInDevice", true);
        device.GetProperty("Output").SetValue(null, Output);
        if (purchased)
            stubs.GetType("Plugin.InAppBilling.BillingStandIn", true).GetMethod("RecordPurchase").Invoke(null, new object[] { "full_version_1" });
        Type tApp = App.GetType("Zaehler.Droid.MainApplication", true), tActivity = App.GetType("Zaehler.Droid.MainActivity", true);
        Call("RunOnMainThread", (Action)(() =>
        {
            object app = Activator.CreateInstance(tApp, IntPtr.Zero, Enum.ToObject(stubs.GetType("Android.Runtime.JniHandleOwnership", true), 0));
            tApp.GetMethod("OnCreate").Invoke(app, null);
            object intent = Activator.CreateInstance(stubs.GetType("Android.Content.Intent", true), app, tActivity);
            object instrumentation = Activator.CreateInstance(stubs.GetType("Android.App.Instrumentation", true));
            instrumentation.GetType().GetMethod("StartActivitySync").Invoke(instrumentation, new[] { intent });
        }));
    }

    object Call(string sMethod, params object[] args)
    {
        try { return device.GetMethod(sMethod).Invoke(null, args); }
        catch (TargetInvocationException ex) { throw ex.InnerException; }
    }

    /// <summary>One command as the user types it; the screen after it.</summary>
    public string Send(string sCommand) => (string)Call("Send", sCommand);

    /// <summary>Several commands; the screen after the last.</summary>
    public string Run(params string[] commands)
    {
        string sScreen = null;
        foreach (string sCommand in commands)
            sScreen = Send(sCommand);
        return sScreen;
    }

    public string Screen => (string)Call("Screen");

    /// <summary>Every line the device showed so far (toasts, shares, links, ...).</summary>
    public IReadOnlyList<string> Events => (IReadOnlyList<string>)device.GetProperty("Events").GetValue(null);

    /// <summary>A file of the app's local folder (the database is Zaehler.db3).</summary>
    public string LocalFile(string sName) => Path.Combine(Folder, "files", sName);
}
