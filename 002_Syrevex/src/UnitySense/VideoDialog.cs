namespace UnitySense
{
using UnityEngine;

using System.Diagnostics; 
using System.Runtime.InteropServices; 
using Microsoft.Win32;
using System;

/**
 * @brief Opens the tutorial video in the default browser
 * 
 * the video shown depends on the product of the current scan application
 */
public class VideoDialog : MonoBehaviour {

    public ApplicationView appView;
    private ScanApplication scanApplication;

private const string defaultNameWin10 = @"Software\Microsoft\Windows\CurrentVersion\Explorer\FileExts\.htm\UserChoice";


    /// <summary>
    /// Reads the ProgId chosen for .htm files, then that ProgId's open command from the classes
    /// root.
    /// </summary>
    internal string GetSystemDefaultBrowserWin10()
    {
        string result = string.Empty;
        RegistryKey defaultKey = null;
        try
        {
            //get the site that handles commands
            RegistryKey ICKey = Registry.CurrentUser.OpenSubKey(defaultNameWin10, false);

            //get the reference to the real key
            object commandKey = ICKey.GetValue("ProgId");
            ICKey.Close();

            //pull default value which contains path to exe
            defaultKey = Registry.ClassesRoot.OpenSubKey(commandKey + @"\shell\open\command", false);
            result = defaultKey.GetValue(null).ToString().ToLower().Replace("" + '"', "");
            // Lowercased with quotes removed, then cut after the last ".exe" to drop arguments,
            // e.g. c:\program files\x\x.exe -- %1 becomes c:\program files\x\x.exe.
            if (!result.EndsWith("exe"))
                result = result.Substring(0, result.LastIndexOf(".exe") + 4);
        }
        catch (Exception ex)
        {
            // Failures return a message starting "ERROR:" instead of throwing.
            result = string.Format("ERROR: An exception of type: {0} occurred in method: {1} in the following module: {2}", ex.GetType(), ex.TargetSite, this.GetType());
        }
        finally
        {
            if (defaultKey != null)
                defaultKey.Close();
        }
        return result;
    }

    public void ShowVideo() {
        
        scanApplication = appView.GetScanApplication();
        
        //But this is the only real way to get the default.
        string default_browser = GetSystemDefaultBrowserWin10();
        // With no scan application nothing opens; otherwise the product name picks which tutorial
        // video is shown.
        if(scanApplication != null)
        {
            if(scanApplication.GetProductName()  == "F250" || scanApplication.GetProductName() == "PRIMESENSE") {
                Process.Start(default_browser, "http://www.youtube.com/embed/1eWUaxq-oGg?rel=0&autoplay=1");
            } else {
                Process.Start(default_browser, "http://www.youtube.com/embed/CbYBjXgOwik?rel=0&autoplay=1");
            }
        }
    }
}
}
