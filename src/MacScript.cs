/*
 * Copies the text of the mac field to the Windows Forms clipboard, then asks LoginManager to close
 * the view.
 */
using System.Windows.Forms;
using UnityEngine;
using UnityEngine.UI;

public class MacScript : MonoBehaviour
{
    public Text mac;
   
    public void FuzhiMac()
    {
        Clipboard.SetText(mac.text);
        LoginManager.GetInstance.CloseMac();
    }
}
