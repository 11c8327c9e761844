/*
 * The central UI hub: it holds named scene objects in Members and drives an embedded browser for
 * H5 pages. Start opens the home page, and each navigation state change registers page-specific JS
 * functions according to curbtnname, which H5LoadBegin and the JumpTo callback set. LoadSoft
 * checks online status and falls back to a cached power.txt to fill SoftPower before invoking
 * SoftLoad. Missing data leads to an exit prompt through ComPort's dialog. The DownLoad JS
 * function validates a file name and starts an .apk download to the desktop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using ZenFulcrum.EmbeddedBrowser;
using XLua;

[Hotfix(HotfixFlag.Stateless)]
[RequireComponent(typeof(Browser))]
public class UIManager : ManagerBase {

    /// <summary>
    /// Filled by RegistMember; Dictionary.Add throws on a duplicate name, so a name must be
    /// unregistered before it is registered again.
    /// </summary>
    public Dictionary<string, GameObject> Members = new Dictionary<string, GameObject>();
    //这个委托是用于记录下载状态然后显示到UI上
    public delegate void DownOrLoad(string filename);
    public DownOrLoad DownOrLoadBegin;
    public delegate void LoadSoftList();
    public LoadSoftList SoftLoad;
    public DontDestoryData dontdate;
    public Dictionary<string, float> OnDownLoad = new Dictionary<string, float>();
    public Image Selected;
    public bool isopensocket = false;

    private Browser browser;

    private string curbtnname;

    public Image loaded;

    public VideoController videopanel;

    private static UIManager _instance;
    public static UIManager GetInstance { get => _instance; }


    private void Awake()
    {
        _instance = this;
        // An object tagged "DontDestory" must exist at Awake; its account value is used for one
        // page URL.
        GameObject p = GameObject.FindGameObjectWithTag("DontDestory");
        dontdate = p.GetComponent<DontDestoryData>();
        curbtnname = string.Empty;
    }

    private bool dianji = false;
    private bool isok = true;

    // Use this for initialization
    void Start () {

        // Members must already hold "BrowserGUI" when Start runs, or the lookup throws
        // KeyNotFoundException.
        browser = Members["BrowserGUI"].GetComponent<Browser>();
        browser.Url = H5Manager.GetInstance.H5DataDic["主页"].url;

        browser.WhenLoaded(Loaeded);
        // Fires on every navigation state change, so the functions for the current button are
        // registered again each time.
        browser.onNavStateChange += () =>
        {
            if (!string.IsNullOrEmpty(curbtnname))
            {
               WhenH5Load(curbtnname);
            }
        };
    }

    public void Loaeded()
    {
        if (loaded != null)
        {
            loaded.gameObject.SetActive(false);
        }
    }

    public void LoadSoft()
    {
        bool isonLine = HttpManager.GetInstance.HttpToPower();
        if (!isonLine)
        {
            if (File.Exists(Application.persistentDataPath + "/power.txt"))
            {
                List<string> list = SoftDataManager.GetInstance.LoadFile(Application.persistentDataPath + "/", "power.txt");
                if (list.Count > 0)
                {
                    // Only the first line is parsed as JSON; entries whose OPEN_STATUS is "1" add
                    // their TYPE_FLAG to SoftPower.
                    PcJson js = JsonUtility.FromJson<PcJson>(list[0]);
                    for (int j = 0; j < js.pdList.Count; j++)
                    {
                        if (js.pdList[j].OPEN_STATUS == "1")
                        {
                            SoftDataManager.GetInstance.SoftPower.Add(js.pdList[j].TYPE_FLAG);
                        }
                    }
                    Text t = Members["RegistName"].GetComponent<Text>();
                    Notices("您当前处于离线状态，部分功能不可用！");
                    t.text += "(离线)";
                    // SoftLoad needs a subscriber, since Invoke on a null delegate throws.
                    SoftLoad.Invoke();
                }
                else
                {
                    CloseSoft();
                }
            }
            else
            {
                CloseSoft();
            }
        }
        else
        {
            SoftLoad.Invoke();
        }
    }

    public void CloseSoft()
    {
        ComPort.Notices("您确定要关闭睿卡教学大厅？", 1);
        // Only the yes handler is set; noticefalse is not touched here.
        ComPort.noticetrue = new ComPort.NoticeDele(ExitProgram);
    }

    public void ExitProgram()
    {
        ComPort.noticetrue = null;
        Application.Quit();
    }

    public void Notices(string str)
    {
        dianji = false;
        Members["notices"].SetActive(true);
        Members["notices_text"].GetComponent<Text>().text = str;
    }

    public bool Affirm(string str)
    {
        return true;
    }

    public void CloseNotices()
    {
        Members["notices"].SetActive(false);
        dianji = true;
    }

    public void SetViewFalse()
    {
        UIBehviour[] views = Members["View"].GetComponentsInChildren<UIBehviour>();
        // Index 0 is skipped. It is the first match in depth-first order, which is View's own
        // UIBehviour when it has one.
        for (int i = 1; i < views.Length; i++)
        {
            views[i].gameObject.SetActive(false);
        }
    }

    public void CanelSelect()
    {
        if (Selected != null)
        {
            Selected.gameObject.SetActive(false);
            Selected = null;
        }
       
    }


    public void RegistMember(string name, GameObject g)
    {
        Members.Add(name, g);
    }

    public void UnRegistMember(string name)
    {
        if (Members.ContainsKey(name))
        {
            Members.Remove(name);
        }
    }

    public Dictionary<string, float> progressdic = new Dictionary<string, float>();
    public Dictionary<string, bool> isdowndic = new Dictionary<string, bool>();

    public void ProgressSlider(float pg,string softname)
    {
        // The indexer adds a new key or overwrites the existing progress value.
        progressdic[softname] = pg;
    }
    string H5savepath;
    public string H5url;

    public float H5DownProgress;
    public bool h5isstop = false;

    public void H5LoadBegin(string url ,string btn_name = "")
    {
        if (loaded != null)
        {
            loaded.gameObject.SetActive(true);
        }
        // Only this button appends the account as a query parameter.
        if (btn_name == "班级相册")
        {
            browser.Url = url + "?account=" + dontdate.account;
        }
        else
        {
            browser.Url = url;
        }
        browser.WhenLoaded(Loaeded);
        // The navigation handler reads curbtnname once the page changes state and registers that
        // page's functions.
        curbtnname = btn_name;
    }

    public void WhenH5Load(string btn_name)
    {
        if(btn_name == "APP下载")
        {
            // Navigating here sets curbtnname to "Download", so the next navigation change
            // registers DownLoad for the new page.
            browser.RegisterFunction("JumpTo", (args) =>
            {
                string url = (string)args[0];
                browser.Url = url;
                browser.WhenLoaded(Loaeded);
                curbtnname = "Download";
            });
        }
        if(btn_name == "Download")
        {
            browser.RegisterFunction("DownLoad", (args) =>
            {
                string filetitle = (string)args[0];
                // Rejecting anything but a bare name keeps the file inside H5savepath and the
                // server folder; "app" passes, "../x" does not.
                if (!IsPlainFileName(filetitle))
                {
                    return;
                }
                if(string.IsNullOrEmpty(H5url))
                {
                    H5url = AppTools.HttpAddress + "/resloadFile/softVersion/";
                }
                if (string.IsNullOrEmpty(H5savepath))
                {
                    H5savepath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory) + "/";
                }
                H5DownProgress = 0;
                Members["download"].gameObject.SetActive(true);
                H5DownLoad h5down = Members["download"].GetComponent<H5DownLoad>();
                h5down.isdown = true;
                // Example: filetitle "demo" gives H5url + "demo.apk", saved under H5savepath.
                string url0 = H5url + filetitle + ".apk";
                if (h5isstop)
                {
                    h5isstop = false;
                }
                HttpManager.GetInstance.DownLoad2(url0, H5savepath, filetitle,"H5");
            });
        }
    }

    /// <summary>
    /// Example: "a/b" fails because Path.GetFileName returns "b", which differs from the input.
    /// </summary>
    private static bool IsPlainFileName(string name)
    {
        return !string.IsNullOrEmpty(name)
            && name != "." && name != ".."
            && name == Path.GetFileName(name)
            && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
    }

    /// <summary>
    /// Hides the download panel and resets its progress; h5isstop is cleared again by the next
    /// DownLoad call.
    /// </summary>
    public void H5IsStop()
    {
        if (!h5isstop)
        {
            h5isstop = true;
        }
        H5DownLoad h5down = Members["download"].GetComponent<H5DownLoad>();
        h5down.isdown = false;
        H5DownProgress = 0;
        h5down.ss.value = 0;
        Members["download"].gameObject.SetActive(false);
    }

    public void CloseTishi()
    {
        Members["bangzhu"].SetActive(false);
        Members["shuangshi"].SetActive(false);
    }

    public void OpenQQ()
    {
        System.Diagnostics.Process.Start("tencent://message/?uin=100000001");
    }
}
