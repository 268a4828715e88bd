/*
 * Provides message boxes and text lookup that can take their wording from the Android app's string
 * resources and fill numbered placeholders such as (&1) with extra arguments. MsgBox and Literal
 * both try a resource named by the key first and fall back to the text passed in. When parameters
 * are given, they fill the placeholders in whichever text is used. MsgBox also resolves up to two
 * button labels, uses the page at the top of the main navigation stack when none is given, and
 * returns the index of the button pressed.
 */
using System;
using System.Threading.Tasks;
using Plugin.CurrentActivity;
using Xamarin.Forms;
using System.Collections.Generic;

namespace VELROREN
{
    public static class mdlFunctions
    {
        /// <summary>
        /// Returns 0 for the first button and 1 for the second. With one button, or with no
        /// commands, it returns 0 once the alert closes.
        /// </summary>
        public async static Task<int> MsgBox(String sText, string sTitle = "", IList<string> commands = null, string sResourceKey = "", string sResourceName = "", int iDefaultCommandIndex = -1, int iCancelCommandIndex = -1, Page page = null, params string[] sParams)
        {
            string sCMD1 = "";
            string sCMD2 = "";

            if (!string.IsNullOrEmpty(sResourceKey))
            {
                //Try to find it in the String Resources
                try
                {
                    // If the activity or its resources cannot be reached, the empty catch keeps
                    // the text and title as set so far, possibly without their placeholders
                    // filled.
                    Android.Content.Context context = CrossCurrentActivity.Current.Activity;
                    String sMessage = null;
                    String sResourceTitle = null;
                    // GetIdentifier returns 0 when no string resource has that name, so each
                    // lookup is optional. For example, the key Save looks up Save for the message
                    // and Save_Title for the title.
                    int id = context.Resources.GetIdentifier(sResourceKey, "string", context.ApplicationInfo.PackageName);
                    if (id != 0) sMessage = context.Resources.GetString(id);
                    id = context.Resources.GetIdentifier(sResourceKey + "_Title", "string", context.ApplicationInfo.PackageName);
                    if (id != 0) sResourceTitle = context.Resources.GetString(id);
                    // An empty resource string is treated like a missing one, and the passed text
                    // is used instead.
                    if (!string.IsNullOrEmpty(sMessage))
                    {
                        //Fill placeholder values
                        if (sParams != null) sMessage = ReplacePlaceholder(sMessage, sParams);
                        sText = sMessage;
                    }
                    else
                    {
                        //Fill placeholder values
                        if (sParams != null) sText = ReplacePlaceholder(sText, sParams);
                    }
                    if (!string.IsNullOrEmpty(sResourceTitle))
                    {
                        //Fill placeholder values
                        if (sParams != null) sResourceTitle = ReplacePlaceholder(sResourceTitle, sParams);
                        sTitle = sResourceTitle;
                    }
                    else
                    {
                        //Fill placeholder values
                        if (sParams != null) sTitle = ReplacePlaceholder(sTitle, sParams);
                    }

                }
                catch { }
            }
            else
            {
                //Fill placeholder values
                if (sParams != null) sText = ReplacePlaceholder(sText, sParams);

                // Without a key, the title is also run through the placeholders, so "(&1)" in it
                // is filled from the same parameters as the message.
                if (sParams != null) sTitle = ReplacePlaceholder(sTitle, sParams);
            }

            // Only the first two commands become buttons; later entries are still looked up and
            // then ignored.
            if (commands != null)
            {
                int i = 0;

                string sLabel = null;
                foreach (string sCommand in commands)
                {
                    i++;
                    if (!string.IsNullOrEmpty(sResourceKey))
                    {
                        Android.Content.Context context = CrossCurrentActivity.Current.Activity;

                        // With a resource key, labels come from "<key>_Command1", "<key>_Command2"
                        // and so on; a missing resource keeps the label from the list.
                        int id = context.Resources.GetIdentifier(sResourceKey + "_Command" + i.ToString(), "string", context.ApplicationInfo.PackageName);
                        // This lookup sits outside any try, so an exception here leaves MsgBox.
                        sLabel = id != 0 ? context.Resources.GetString(id) : sCommand;
                    }
                    else
                    {
                        // i is one-based, so commands[i - 1] is the current sCommand.
                        sLabel = commands[i - 1];
                    }

                    if (i == 1) sCMD1 = sLabel;

                    if (i == 2) sCMD2 = sLabel;
                }
            }

            // For example, with a navigation stack of [Home, Detail], the alert is shown on
            // Detail. An empty stack falls back to a new, unattached Page.
            if (page == null)
            {
                if (Xamarin.Forms.Application.Current.MainPage.Navigation.NavigationStack.Count > 0)
                {
                    int index = Xamarin.Forms.Application.Current.MainPage.Navigation.NavigationStack.Count - 1;
                    page = Xamarin.Forms.Application.Current.MainPage.Navigation.NavigationStack[index];
                }
                else
                {
                    page = new Page();
                }
            }

            //Set Default Button Text if Button 1 is empty
            if (string.IsNullOrEmpty(sCMD1)) sCMD1 = "OK";

            // A single label gives a one-button alert; two labels give a choice.
            if (string.IsNullOrEmpty(sCMD2))
            {
                await page.DisplayAlert(sTitle, sText, sCMD1);
                return 0;
            }
            else
            {
                // DisplayAlert returns true for its accept button, which is sCMD1.
                if (await page.DisplayAlert(sTitle, sText, sCMD1, sCMD2))
                    return 0; //Button 1
                else
                    return 1; //Button 2
            }
        }

        /// <summary>
        /// Returns the resource text for the key if it exists and is not empty, otherwise sText;
        /// placeholders are filled in either case when parameters are given. Any exception, such as
        /// there being no current activity, returns sText as it stood at that point.
        /// </summary>
        public static string Literal(String sText, string sResourceKey = "", string sResourceName = "", params string[] sParams)
        {
            try
            {
                if (!string.IsNullOrEmpty(sResourceKey))
                {
                    //Try to find it in the String Resources
                    string sResourceText = null;
                    Android.Content.Context context = CrossCurrentActivity.Current.Activity;
                    int id = context.Resources.GetIdentifier(sResourceKey, "string", context.ApplicationInfo.PackageName);
                    if (id != 0) sResourceText = context.Resources.GetString(id);
                    if (!string.IsNullOrEmpty(sResourceText))
                    {
                        //Fill placeholder values
                        if (sParams != null) sResourceText = ReplacePlaceholder(sResourceText, sParams);
                        sText = sResourceText;
                    }
                    else
                    {
                        //Fill placeholder values
                        if (sParams != null) sText = ReplacePlaceholder(sText, sParams);
                    }
                }
                else
                {
                    //Fill placeholder values
                    if (sParams != null) sText = ReplacePlaceholder(sText, sParams);
                }
            }
            catch { }
            return sText;
        }

        /// <summary>
        /// Replaces each (&amp;n) with the n-th parameter, counting from 1. An n outside the
        /// parameters, or content that is not a number, becomes "?". For example, "Hi (&amp;1),
        /// (&amp;3)!" with ["x"] gives "Hi x, ?!".
        /// </summary>
        private static string ReplacePlaceholder(string sText, string[] sParam)
        {
            string sRest = sText;
            try
            {
                string sLabel = "";
                int iParam = 0;

                if (sParam == null)
                {
                    return sText;
                }

                if (sParam.Length == 0)
                {
                    return sText;
                }

                // Empty text becomes the parameters joined by single spaces, so ["a", "b"] gives
                // "a b".
                if (String.IsNullOrEmpty(sText))
                {
                    foreach (string sValue in sParam)
                    {
                        sLabel += sValue + " ";
                    }
                    return sLabel.Trim();
                }

                //Find Placeholders '(&1)'
                do
                {
                    int iFound = sRest.IndexOf("(&");
                    if (iFound >= 0)
                    {
                        // iEnd is the length of "&n" between the parentheses. With no closing
                        // parenthesis IndexOf gives -1, iEnd turns negative, and the rest is
                        // copied unchanged.
                        int iEnd = sRest.IndexOf(")", iFound) - iFound - 1;
                        if (iEnd > 0)
                        {
                            sLabel += sRest.Substring(0, iFound);
                            // Skips the "&" and parses the digits up to ")", so "(&12)" picks the
                            // twelfth parameter.
                            if (int.TryParse(sRest.Substring(iFound + "(&".Length, iEnd - 1), out iParam))
                            {
                                try
                                {
                                    sLabel += sParam[iParam - 1];
                                }
                                catch
                                {
                                    sLabel += "?";
                                }

                            }
                            else
                            {
                                sLabel += "?";
                            }
                            // Scanning resumes after the closing parenthesis, so a "(&" inside an
                            // inserted value is never scanned again.
                            sRest = sRest.Substring(sRest.IndexOf(")", iFound) + ")".Length);
                        }
                        else
                        {
                            sLabel += sRest;
                            break;
                        }
                    }
                    else
                    {
                        sLabel += sRest;
                        break;
                    }
                }
                while (true);

                return sLabel;
            }
            catch
            {
                // An exception returns sRest, the part not yet scanned at that point.
                return sRest;
            }
        }
    }
}
