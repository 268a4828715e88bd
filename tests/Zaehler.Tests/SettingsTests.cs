using System.Globalization;
using System.Reflection;
using System.Runtime.Loader;
using SQLite;

namespace Zaehler.Tests;

public class SettingsTests
{
    /// <summary>
    /// Searches only the load context that holds the app, so the types come from the same copy the
    /// app itself uses. First throws if no assembly named Stubs is loaded there.
    /// </summary>
    static Assembly Stubs(Phone phone) => AssemblyLoadContext.GetLoadContext(phone.App).Assemblies.First(a => a.GetName().Name == "Stubs");

    /// <summary>
    /// Calls the static RunOnMainThread, hence the null target, and passes the delegate as its
    /// single argument.
    /// </summary>
    static void OnMain(Phone phone, Action action) => Stubs(phone).GetType("Stubs.StandInDevice", true).GetMethod("RunOnMainThread").Invoke(null, new object[] { action });

    /// <summary>Opens an app page as its caller would: made on the device's main thread, its flags set, pushed (modally or on
    /// the main page), and awaited until it closes where it offers PageClosedTask.</summary>
    static object Open(Phone phone, string sType, bool bModal, object[] args, params (string, object)[] flags) => Open(phone, sType, bModal, args, null, flags);

    /// <summary>As above; sTapAtOnce names a button the user taps as soon as the page is shown, before its OnAppearing work ends.</summary>
    static object Open(Phone phone, string sType, bool bModal, object[] args, string sTapAtOnce, params (string, object)[] flags)
    {
        // tApp is the base type of the app's App class, which is used to reach Current and
        // MainPage. tPage comes from that same assembly so that the push overload taking a Page
        // parameter can be selected.
        Type tApp = phone.App.GetType("VELROREN.App", true).BaseType, tPage = tApp.Assembly.GetType("Xamarin.Forms.Page", true);
        object page = null;
        OnMain(phone, async () =>
        {
            page = Activator.CreateInstance(phone.App.GetType(sType, true), args);
            // GetField with no binding flags finds only public instance fields. The flags are set
            // after construction and before the page is pushed.
            foreach (var (sName, value) in flags) page.GetType().GetField(sName).SetValue(page, value);
            object nav = tPage.GetProperty("Navigation").GetValue(tApp.GetProperty("MainPage").GetValue(tApp.GetProperty("Current").GetValue(null)));
            // The navigation method is looked up through the INavigation interface with a Page
            // parameter, and the Task it returns is awaited before any tap or wait.
            await (Task)nav.GetType().GetInterface("INavigation").GetMethod(bModal ? "PushModalAsync" : "PushAsync", new[] { tPage }).Invoke(nav, new[] { page });
            // The button is read from a non-public instance field, and SendClicked raises its
            // click as soon as the push has completed.
            if (sTapAtOnce != null) { object button = page.GetType().GetField(sTapAtOnce, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(page); button.GetType().GetMethod("SendClicked").Invoke(button, null); }
            // The null-conditional lets pages without PageClosedTask return right after the push
            // instead of throwing.
            if (page.GetType().GetProperty("PageClosedTask")?.GetValue(page) is Task closed) await closed;
        });
        return page;
    }

    static bool IsPasswordOK(object page) => (bool)page.GetType().GetField("IsPasswordOK").GetValue(page);

    static string DbPwd(Phone phone)
    {
        using var db = new SQLiteConnection(phone.LocalFile("Zaehler.db3"));
        // The tests compare this value with the empty string to tell whether a password is stored.
        return db.ExecuteScalar<string>("SELECT DbPwd FROM Version_SYS_T");
    }

    [Fact]
    public void OptionsAreKeptAndShownFromTheReadingsPageAndTheReadingPageTurnsOnTheFlashlight()
    {
        var phone = new Phone();
        // The options are chosen on the main page's settings and then read back from the settings
        // opened on the readings page, which shows they are kept across pages.
        phone.Run("tap Settings", "pick cboChartSeriesType 2", "pick cboCsvSeparator Tab", "toggle optFlashlight", "back", "select Beispiel-Zähler", "tap Show");
        string s = phone.Send("tap Settings");
        Assert.Contains("cboChartSeriesType: Säulendiagramm", s);
        Assert.Contains("cboCsvSeparator: Tab", s);
        Assert.Contains("optFlashlight: on", s);
        phone.Run("back", "tap Add");
        // Events records device actions; opening the reading page with optFlashlight on adds this
        // entry.
        Assert.Contains("flashlight: on", phone.Events);
    }

    [Fact]
    public void InfoShowsNameAndVersionAndOpensTheLinks()
    {
        var phone = new Phone();
        string s = phone.Run("tap Settings", "tab 2");
        Assert.Contains("lblAppName: Zähler", s);
        Assert.Contains("lblAppVersion: Version 1.0", s);
        phone.Run("tap hlbAppWebURL", "tap hlbAppMailTo", "tap hlbAppPrivacyURL");
        // The expected privacy path follows the current UI language, so the test passes under
        // either culture.
        string sPolicy = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "de" ? "datenschutzrichtlinie-apps" : "privacy-policy-apps-EN";
        Assert.Equal(new[] { "open: https://www.meterapps.example/", "open: mailto:apps@meterapps.example", "open: https://www.meterapps.example/" + sPolicy },
            phone.Events.Where(e => e.StartsWith("open:")));
    }

    [Fact]
    public void BuyInTheTrialFindsNoInternetAndAPurchaseFoundLaterMakesTheFullVersion()
    {
        var phone = new Phone();
        Assert.Contains("(Trial)", phone.Send("tap Buy app"));
        Assert.Contains("toast: No Internet", phone.Events);
        // The test records a purchase and the app asks the store again, as at its next start.
        Stubs(phone).GetType("Plugin.InAppBilling.BillingStandIn", true).GetMethod("RecordPurchase").Invoke(null, new object[] { "full_version_1" });
        OnMain(phone, () =>
        {
            object activity = Stubs(phone).GetType("Plugin.CurrentActivity.CrossCurrentActivity", true).GetProperty("Current").GetValue(null);
            activity = activity.GetType().GetProperty("Activity").GetValue(activity);
            activity.GetType().GetMethod("WasItemPurchased").Invoke(activity, new object[] { "full_version_1" });
        });
        AssertFullVersion(phone.Screen);
    }

    [Fact]
    public void APurchaseMadeBeforeTheStartGivesTheFullVersion() => AssertFullVersion(new Phone(purchased: true).Screen);

    static void AssertFullVersion(string s)
    {
        Assert.Contains("==== Zähler ====", s);
        Assert.Contains("Backup", s);
        Assert.Contains("Restore", s);
        Assert.DoesNotContain("Buy app", s);
    }

    [Fact]
    public void LoginPageSetsAPasswordOnlyWhenRepeatedAndCloses()
    {
        var phone = new Phone();
        object page = Open(phone, "VELROREN.LoginPage", true, new object[0], ("ShowNewPasswordEntry", true));
        Assert.DoesNotContain("txtPwd:", phone.Screen);
        string s = phone.Run("type txtPwdNew abc", "type txtPwdRepeat abd", "tap OK");
        Assert.Contains("New password and repetition do not match.", s);
        Assert.Contains("(LoginPage)", phone.Send("answer OK"));
        // After the mismatch the column is still empty, so nothing was stored.
        Assert.Equal("", DbPwd(phone));
        Assert.Contains("(MainPage)", phone.Run("type txtPwdRepeat abc", "tap OK"));
        Assert.True(IsPasswordOK(page));
        Assert.NotEqual("", DbPwd(phone));
    }

    [Fact]
    public void LoginPageClosesAfterThreeWrongPasswordsAcceptsTheRightOneAndRemovesIt()
    {
        var phone = new Phone();
        Open(phone, "VELROREN.LoginPage", true, new object[0], ("ShowNewPasswordEntry", true));
        phone.Run("type txtPwdNew abc", "type txtPwdRepeat abc", "tap OK");
        object page = Open(phone, "VELROREN.LoginPage", true, new object[0]);
        Assert.Contains("Wrong password", phone.Run("type txtPwd abd", "tap OK"));
        // The second and third OK are tapped with the same wrong entry. The third failure closes
        // the page to MainPage and leaves IsPasswordOK false.
        Assert.Contains("(LoginPage)", phone.Run("answer OK", "tap OK", "answer OK"));
        Assert.Contains("(MainPage)", phone.Run("tap OK", "answer OK"));
        Assert.False(IsPasswordOK(page));
        // With both flags set, entering the right password and toggling chkNoPwd accepts the login
        // and clears the stored password back to the empty string.
        page = Open(phone, "VELROREN.LoginPage", true, new object[0], ("ShowNewPasswordEntry", true), ("ShowOptionForNoPassword", true));
        Assert.Contains("(MainPage)", phone.Run("type txtPwd abc", "toggle chkNoPwd", "tap OK"));
        Assert.True(IsPasswordOK(page));
        Assert.Equal("", DbPwd(phone));
    }

    [Fact]
    public void LoginPageAsksForTheStoredPasswordWhenOkIsTappedAtOnce()
    {
        var phone = new Phone();
        Open(phone, "VELROREN.LoginPage", true, new object[0], ("ShowNewPasswordEntry", true));
        phone.Run("type txtPwdNew abc", "type txtPwdRepeat abc", "tap OK");
        // OK is tapped before anything is typed, and because a password is stored, the empty entry
        // is rejected as wrong.
        object page = Open(phone, "VELROREN.LoginPage", true, new object[0], "btnOK");
        Assert.Contains("Wrong password", phone.Screen);
        Assert.False(IsPasswordOK(page));
    }

    [Fact]
    public void WebViewPageShowsTheFileItWasOpenedWith()
    {
        var phone = new Phone();
        // The file path reaches the page only as its constructor argument.
        Open(phone, "VELROREN.WebViewPage", true, new object[] { "/sdcard/Documents/Report.pdf" });
        Assert.Contains("web view webView: /sdcard/Documents/Report.pdf", phone.Screen);
    }

    [Fact]
    public void TestPageShowsNamesAndVersionsOpensPagesAndLogs()
    {
        var phone = new Phone();
        // Pushed non-modally; the page has no PageClosedTask to wait on, so Open returns once it
        // is shown.
        Open(phone, "Shared.TestPage", false, new object[0]);
        Assert.Contains("lblTitle: Zähler 1.0", phone.Screen);
        Assert.Contains("Zaehler.db3 1", phone.Screen);
        Assert.Contains("(MeterReadingsPage)", phone.Send("tap Details"));
        Assert.Contains("(MeterGroupEditPage)", phone.Run("back", "type txtGroupID 1", "tap Gruppe"));
        // After Yes, the typed line appears on screen, tab-separated after the app name and
        // version, and in Error.log.
        phone.Run("back", "type txtLog Hello", "tap Log", "answer Yes");
        Assert.Contains("Zähler 1.0\tHello", phone.Screen);
        Assert.Contains("Hello", File.ReadAllText(phone.LocalFile("Error.log")));
    }
}
