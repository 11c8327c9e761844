/*
 * Finds and opens the serial port for the connected device, using a yes/no dialog to step through
 * a probe when needed. Start restores the last saved port name from com.txt in the persistent data
 * folder. BeginCom opens that port directly if it is still listed; otherwise it asks whether to
 * probe. The probe walks the port list by the field i: each port that opens gets a hex payload and
 * a question, answered through savecom (keep this port) or falsecom (try the next index). The
 * static noticetrue/noticefalse delegates hold the pending answer handler, and the handlers clear
 * them before acting.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using UnityEngine;
using System.Text;
using XLua;

[Hotfix(HotfixFlag.Stateless)]
public class ComPort : MonoBehaviour {

    public delegate void NoticeDele();

    /// <summary>
    /// One cached dialog reused by every Notices call; it is created on first use under the scene
    /// object named "Canvas".
    /// </summary>
    public static Notices notice;
    public static GameObject NoticePrefab;

    /// <summary>
    /// Run by CloseNoticestrue and CloseNoticesfalse when the dialog's yes or no button is pressed.
    /// Whoever shows a question assigns them right after calling Notices; null means the button
    /// only closes the dialog.
    /// </summary>
    public static NoticeDele noticetrue;
    public static NoticeDele noticefalse;
    public static NoticeDele noticequeren;

    public static string strProtName = "";//string类型的串口名称
    public static string strBaudRate = "9600";//9600E81 波特率
    public static string strDataBits = "8";//数据位
    public static string strStopBits = "1";//固定是静止位1
    /// <summary>
    /// Static, so every ComPort instance and SocketManager's relay write through the same port
    /// object.
    /// </summary>
    static SerialPort sp;//串口对象       

    string[] portarray;

    /// <summary>
    /// Index into portarray of the port currently being probed; savecom reads it to know which port
    /// the user confirmed.
    /// </summary>
    int i;

    private string compath;
    private string comflie = "com.txt";

    private string softname = string.Empty;


    private void Start()
    {
        compath = Application.persistentDataPath + "/";
        if (File.Exists(compath + comflie))
        {
            // Only the file's last line is used, so the most recent name wins; an empty file
            // leaves strProtName as it was.
            List<string> list = SoftDataManager.GetInstance.LoadFile(compath, comflie);
            if (list.Count > 0)
            {
                strProtName = list[(list.Count - 1)];
            }
        }
    }

    public void BeginCom(string softname1)
    {
        // Refreshed so the saved name is checked against the ports present right now.
        portarray = SerialPort.GetPortNames();
        softname = softname1;
        if (!string.IsNullOrEmpty(strProtName))
        {
            if (Array.IndexOf(portarray, strProtName) != -1)
            {
                // On success IsOpenCom also calls enterclass, so the flow continues without
                // further prompts.
                IsOpenCom(true);
            }
            else
            {
                Notices("没有检测到正确的端口，是否调试古筝", 1);
                noticetrue = DebugComBtn;
            }
        }
        else
        {
            Notices("没有检测到正确的端口，是否调试古筝", 1);
            noticetrue = DebugComBtn;
        }  
    }

    public void DebugComBtn()
    {
        // A fresh port list and i reset to 0 make every probe start from the first port.
        portarray = SerialPort.GetPortNames();
        noticetrue = null;
        noticefalse = null;
        i = 0;
        DebugCom(i);
    }



    /// <summary>
    /// One probe step, re-entered by recursion and by falsecom. Example with ports {A, B, C}: A
    /// fails to open twice, so i becomes 1 and B is tried; B opens and the user answers no,
    /// falsecom sets i to 2 and C is tried; after C, i is 3, not below Length, so the "not
    /// connected" prompt appears.
    /// </summary>
    public void DebugCom(int i)
    {
        // Hex text, turned into bytes two characters at a time by GetByteArray.
        string lightson = "fffffffffffffffffffffffffffffffffffffffffffffffffffffffffffffff0";
        if (i < portarray.Length)
        {
            sp = new SerialPort(portarray[i]);
            sp.BaudRate = int.Parse(strBaudRate);//波特率
            sp.PortName = portarray[i];
            sp.DataBits = int.Parse(strDataBits);// 数据位

            try
            {
                sp.Open();
            }
            catch (Exception)
            {
                // A failed Open is retried once after Close; if it fails again, the next port is
                // tried.
                sp.Close();
                try
                {
                    sp.Open();
                }
                catch (Exception)
                {
                    sp = null;
                    // Increments the field, not the parameter, so savecom and falsecom later see
                    // the index of the port actually probed.
                    DebugCom(++this.i);
                    return;
                }
            }
            // No answer is awaited here; the method returns and the flow resumes from whichever
            // button callback runs.
            if (sp.IsOpen)
            {
                SendData(lightson);
                Notices("您的古筝灯有没有亮？", 1);
                noticetrue = savecom;
                noticefalse = falsecom;
            }
        }
        else
        {
            // Reached when every port was tried or none is listed; only yes has a handler, no just
            // closes the dialog.
            Notices("古筝没有连接，是否进入课程？", 1);
            noticetrue = enterclass;
            noticefalse = null;
        }
    }

    public void enterclass()
    {
        noticetrue = null;
        noticefalse = null;
        if (!string.IsNullOrEmpty(softname))
        {
            // softname is cleared afterwards, so a second call does nothing until BeginCom
            // supplies a new name.
            SoftDataManager.GetInstance.CheckFiles(softname, true);
            softname = string.Empty;
        }

    }

    public void savecom()
    {
        // A zero payload is written while the port is still open; Close comes after.
        SendData("0000000000000000000000000000000000000000000000000000000000000000");
        sp.Close();
        noticetrue = null;
        noticefalse = null;
        // The confirmed name becomes the current setting and is saved for the next Start; sp stays
        // assigned, so a later IsOpenCom(true) reopens this same object.
        strProtName = portarray[i];
        SoftDataManager.GetInstance.CreateFile(compath, comflie, portarray[i], false);
        enterclass();
    }

    public void falsecom()
    {
        SendData("0000000000000000000000000000000000000000000000000000000000000000");
        sp.Close();
        noticetrue = null;
        noticefalse = null;
        // The next index, with sp dropped so DebugCom builds a new port object.
        i++;
        sp = null;
        DebugCom(i);
    }

    /// <summary>
    /// With flag true, returns true only if Open succeeds and then continues via enterclass; a
    /// failure shows the probe prompt and returns false. With flag false, it closes the port and
    /// returns false. strStopBits is only checked for being non-empty, not applied.
    /// </summary>
    public bool IsOpenCom(bool flag)
    {
        bool isopen = false;
        if (flag)//打开串口
        {
            if (strProtName != "" && strBaudRate != "" && strDataBits != "" && strStopBits != "")
            {
                try
                {
                    // Close comes before Open because Open on an already open SerialPort throws.
                    if (sp != null)
                    {
                        sp.Close();
                        sp.Open();
                    }
                    else
                    {
                        sp = new SerialPort();
                        sp.BaudRate = int.Parse(strBaudRate);//波特率
                        sp.PortName = strProtName;
                        sp.DataBits = int.Parse(strDataBits);// 数据位
                        sp.Open();
                    }
                    isopen = true;
                    enterclass();

                }
                catch (Exception )
                {
                    Notices("没有检测到正确的端口，是否调试古筝?", 1);
                    noticetrue = DebugComBtn;
                }
            }
        }
        else//关闭串口
        {
            if (sp.IsOpen)
                sp.Close();
            isopen = false;
        }
        return isopen;
    }

    public void SendData(string receiveData)
    {
        // When open, the hex text is converted and written; a write failure gets one Close/Open
        // retry, but the data is not resent. When closed, it only tries to open, so this call's
        // data is dropped.
        if (sp.IsOpen)
        {
            try
            {
                // The port's Encoding affects string writes only; Write with a byte array sends
                // the bytes as given.
                sp.Encoding = System.Text.Encoding.GetEncoding("UTF-8");
                byte[] WriteBuffer = GetByteArray(receiveData);
                sp.Write(WriteBuffer, 0, WriteBuffer.Length);
        }
        catch (Exception)
        {
                try
                {
                    sp.Close();
                    sp.Open();
                }
                catch (Exception)
                {

                }
            }
        }
        else
        {
            try
            {
                sp.Open();
            }
            catch (Exception)
            {

            }
        }
    }
    /// <summary>
    /// 字符串转16进制字节数组
    /// </summary>
    /// <param name="shex"></param>
    /// <returns></returns>
    public byte[] GetByteArray(string shex)
    {
        // Example: "0a1B" is upper-cased to "0A1B", spaced to "0A 1B ", split into "0A", "1B" and
        // a trailing empty entry, giving bytes 0x0A and 0x1B.
        List<byte> byteList = new List<byte>();
        if (string.Empty != shex)
        {
            shex = shex.ToUpper();
            // Inserts a space after each pair; an odd trailing character stays alone, so "ABC"
            // yields 0xAB and 0x0C.
            string hexStr = System.Text.RegularExpressions.Regex.Replace(shex, ".{2}", "$0 ");
            string[] hexArr = hexStr.Split(' ');
            for (int i = 0; i < hexArr.Length; i++)
            {
                if (hexArr[i] != string.Empty)
                    byteList.Add(Convert.ToByte(hexArr[i], 16));
            }
        }
        return byteList.ToArray();
    }

    /// <summary>
    /// bz selects the dialog mode read by Notices.Start, where 1 shows the yes/no buttons. Start
    /// runs once, so a reused dialog only gets its text and field updated.
    /// </summary>
    public static void Notices(string str, ushort bz = 0)
    {
        if (NoticePrefab == null)
            NoticePrefab = Resources.Load<GameObject>("Prefab/debug");
        GameObject go;
        if (notice == null)
        {
            go = Instantiate<GameObject>(NoticePrefab, GameObject.Find("Canvas").transform);
            notice = go.GetComponent<Notices>();
            // Moves it to the end of Canvas's children so it draws above them.
            go.transform.SetAsLastSibling();
            notice.bz = bz;
            notice.content.text = str;
        }
        else
        {
            notice.bz = bz;
            notice.content.text = str;
        }
        notice.gameObject.SetActive(true);
    }

    /// <summary>
    /// 关闭提示框
    /// </summary>
    public static void CloseNotices()
    {
        if (notice != null)
        {
            notice.gameObject.SetActive(false);
        }
    }

    public static void CloseNoticesqueren()
    {
        CloseNotices();
        if (noticequeren != null)
        {
            noticequeren();
        }
    }
    /// <summary>
    /// 确认通过
    /// </summary>
    public static void CloseNoticestrue()
    {
        // The dialog closes before the callback runs, so a callback that calls Notices again
        // reactivates the same dialog with new text; the probe chains its questions this way.
        CloseNotices();
        if (noticetrue != null)
        {
            noticetrue();
        }
    }
    /// <summary>
    /// 确认不通过
    /// </summary>
    public static void CloseNoticesfalse()
    {
        CloseNotices();
        if (noticefalse != null)
        {
            noticefalse();
        }
    }



}
