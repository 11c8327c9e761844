/*
 * Backs two window buttons: one minimizes the currently focused window through user32 ShowWindow,
 * and the other quits the application.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Runtime.InteropServices;
[XLua.Hotfix]
public class MinOrQuit : MonoBase
{
    /// <summary>
    /// Win32 show command that minimizes the window.
    /// </summary>
    const int SW_SHOWMINIMIZED = 2;
    [DllImport("user32.dll")]
    public static extern bool ShowWindow(System.IntPtr hwnd, int nCmdShow);
    [DllImport("user32.dll")]
    static extern System.IntPtr GetForegroundWindow();


    public void OnClickMinimize()
    {
        ShowWindow(GetForegroundWindow(), SW_SHOWMINIMIZED);
    }
    public void ExitBtn()
    {
        Application.Quit();
    }

}
