/*
 * Controls one software icon whose state is kept in power.text. "未下载" starts a download, "未授权"
 * rechecks purchase rights, and an empty text means downloaded and hands off to ComPort or
 * CheckFiles. It shares UIManager's member, progress and selection state with SoftDownLoad, the
 * row it shows while downloading. It also listens on SoftDataManager.redown to restart a download
 * when files are missing or a new version exists. ComPort.noticetrue and noticefalse carry the
 * yes/no answers of its dialogs, and each handler clears the callback it was called through.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using XLua;

[HotfixAttribute]
public class Softicon : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler{
    public string softname;
    public Image selected;
    public Text power;
    public GameObject download;
    public ComPort com;
    public GameObject delbtn;
    Button softbtn;

    public SoftData sd;
    SoftDownLoad sl;

    Sprite beginimg;

    // Use this for initialization
    void Start () {
        // com is null when the main camera has no ComPort, which sends GZ_JG software down the
        // CheckFiles branch.
        com = Camera.main.GetComponent<ComPort>();
        beginimg = Resources.Load<Sprite>("Soft/btn_start");
        softbtn = this.transform.GetComponent<Button>();
        sl = download.GetComponent<SoftDownLoad>();
        // An icon that starts in the downloading state is shown paused, with its bar restored from
        // the progress saved in OnDownLoad.
        if (power.text=="下载中")
        {
            download.gameObject.SetActive(true);
            sl.progress_notices.text = "已暂停";
            power.gameObject.SetActive(false);
            sl.name = sd.softname;
            UIManager.GetInstance.RegistMember(sd.softname, sl.gameObject);
            sl.ProgressSlider(UIManager.GetInstance.OnDownLoad[sd.softname]);
            sl.stop.sprite = beginimg;
        }
        //该代码用于将该条件代理到函数中，在下载函数调用做过判断之后，会返回给这个函数
        SoftDataManager.GetInstance.redown += redowned;
        //用于下载界面将一些课件删除按钮显示出来
        delbtn.GetComponent<Button>().onClick.AddListener(DelSoft);
        // The delete button starts hidden and appears only on hover over a downloaded icon.
        delbtn.SetActive(false);
        
    }

    public void OnclcikDownload() {
        selected.gameObject.SetActive(true);
        UIManager.GetInstance.CanelSelect();
        UIManager.GetInstance.Selected = selected;
        if (power.text=="未下载")
        {
            // The button switches to sprite swap with loadedimg for every state and is disabled,
            // so it ignores clicks while the download row is shown.
            Image img = softbtn.GetComponent<Image>();
            img.sprite = UIManager.GetInstance.dontdate.imglist[sd.loadedimg];
            SpriteState ss = new SpriteState();
            ss.highlightedSprite = UIManager.GetInstance.dontdate.imglist[sd.loadedimg];
            ss.pressedSprite = UIManager.GetInstance.dontdate.imglist[sd.loadedimg];
            ss.disabledSprite = UIManager.GetInstance.dontdate.imglist[sd.loadedimg];
            softbtn.spriteState = ss;
            softbtn.transition = Selectable.Transition.SpriteSwap;
            softbtn.targetGraphic = img;
            download.gameObject.SetActive(true);
            sl.progress_notices.text = "下载中";
            softbtn.enabled = false;
            power.text = "下载中";
            power.gameObject.SetActive(false);
            // Naming the row after the software is what keys its progress polling and its pause
            // and resume calls.
            sl.name = sd.softname;
            UIManager.GetInstance.RegistMember(sd.softname, sl.gameObject);
            sl.isdownload = true;
            UIManager.GetInstance.DownOrLoadBegin(sd.softname);
        }
        else if (power.text=="未授权")
        {
            bool isonline = HttpManager.GetInstance.HttpToPower();
            // Rights are matched by the id as a string; for example, id 12 must appear as "12" in
            // SoftPower. On success the text becomes 未下载, and the recursive call takes the
            // download branch.
            if (isonline&& SoftDataManager.GetInstance.SoftPower.Contains(sd.id+""))
            {
                power.text = "未下载";
                UIManager.GetInstance.Notices("已开通，正在下载！");
                OnclcikDownload();
            }
            else {
                UIManager.GetInstance.Notices("尊敬的用户，您的账号尚未开通该课程，请联系客服购买开通。\n\n客服电话：400-000-0000\n客服QQ：100000000");
            }
        }
        else if (power.text==string.Empty)
        {
            //特殊通道，改送在手
            if (sd.softflag == "GZ_JG"&&com!=null)
            {
                // The socket is opened only if UIManager reports it closed, before BeginCom gets
                // the software name.
                if (!UIManager.GetInstance.isopensocket)
                {
                    SocketManager.GetInstance.OpenSocket();
                }
                com.BeginCom(sd.softname);
            }
            else
            {
                SoftDataManager.GetInstance.CheckFiles(sd.softname, true);
            }
        }
    }
    public void redowned(string retname,int bz)
    {
        // Every icon subscribes to redown, so this name check stops the others from reacting. bz 1
        // means the files were removed and the download restarts from 0; bz 2 asks whether to
        // update.
        if (retname==sd.softname)
        {
            if (bz==1)
            {
                UIManager.GetInstance.Notices(retname + "文件被人为删除，系统将重新下载！");
                download.gameObject.SetActive(true);
                sl.progress_notices.text = "下载中";
                sl.downslider.value = 0;
                if (UIManager.GetInstance.progressdic.ContainsKey(sd.softname))
                {
                    UIManager.GetInstance.progressdic[sd.softname] = 0;
                }
                
                softbtn.enabled = false;
                power.text = "下载中";
                power.gameObject.SetActive(false);
                sl.name = sd.softname;
                // The row is registered under the software name if absent; otherwise the existing
                // entry is overwritten.
                if (!UIManager.GetInstance.Members.ContainsKey(sd.softname))
                {
                    UIManager.GetInstance.RegistMember(sd.softname, sl.gameObject);
                }
                else
                {
                    UIManager.GetInstance.Members[sd.softname] = sl.gameObject;
                }

                sl.isdownload = true;
                UIManager.GetInstance.DownOrLoadBegin(sd.softname);
            }
            else if (bz==2)
            {
                // Yes runs UpdateDown and no runs entersoft, through ComPort's callbacks.
                ComPort.Notices(retname+"已有新版本，是否更新?",1);
                ComPort.noticetrue = () => UpdateDown();
                ComPort.noticefalse = () => entersoft();
            }
        }
    }
    /// <summary>
    /// Clears both callbacks so the dialog's answer acts once, calls dzf for the software, then
    /// restarts the download the same way as bz 1.
    /// </summary>
    public void UpdateDown() {
        ComPort.noticefalse = null;
        ComPort.noticetrue = null;
        SoftDataManager.GetInstance.dzf(sd.softname);
        download.gameObject.SetActive(true);
        sl.progress_notices.text = "下载中";
        // Reset to 0 so the row does not take the finished old download for the new one.
        if (UIManager.GetInstance.progressdic.ContainsKey(sd.softname))
        {
            UIManager.GetInstance.progressdic[sd.softname] = 0;
        }
        softbtn.enabled = false;
        power.text = "下载中";
        power.gameObject.SetActive(false);
        sl.name = sd.softname;
        if (!UIManager.GetInstance.Members.ContainsKey(sd.softname))
        {
            UIManager.GetInstance.RegistMember(sd.softname, sl.gameObject);
        }
        else
        {
            UIManager.GetInstance.Members[sd.softname] = sl.gameObject;
        }

        sl.isdownload = true;
        UIManager.GetInstance.DownOrLoadBegin(sd.softname);
    }
    /// <summary>
    /// Declining the update checks the existing files with false, not the true used after a click.
    /// </summary>
    public void entersoft() {
        ComPort.noticefalse = null;
        ComPort.noticetrue = null;
        SoftDataManager.GetInstance.CheckFiles(sd.softname, false);
    }
    /// <summary>
    /// 当鼠标进入按钮区域时
    /// </summary>
    /// <param name="eventData"></param>
    public void OnPointerEnter(PointerEventData eventData)
    {
        //如果该软件已下载时
        if (power.text==string.Empty)
        {
            delbtn.gameObject.SetActive(true);
        }
    }
    /// <summary>
    /// 当鼠标离开按钮区域时
    /// </summary>
    /// <param name="eventData"></param>
    public void OnPointerExit(PointerEventData eventData)
    {
        delbtn.gameObject.SetActive(false);
    }

    /// <summary>
    /// 删除课件
    /// </summary>
    public void DelSoft() {
        // Deletion waits for confirmation through ComPort.noticetrue.
        ComPort.Notices("确定要删除？删除操作不可逆，请谨慎操作！！！",1);

        ComPort.noticetrue = () => DelQueren();

    }

    /// <summary>
    /// Runs on confirmation and clears the callback so it fires once. When softname is set, it
    /// deletes the installed executable and the cached zip in persistentDataPath/softeware, each
    /// only if present.
    /// </summary>
    private void DelQueren()
    {
        ComPort.noticetrue = null;
        if (!string.IsNullOrEmpty(softname))
        {
            // The executable path joins panfu, the library folder, the entry's installpath and
            // exename, and the entry is looked up by the softname field.
            string delpath = SoftDataManager.GetInstance.panfu + "/睿卡软件库(勿删)/" + SoftDataManager.GetInstance.SoftDataList[softname].installpath + "/" + SoftDataManager.GetInstance.SoftDataList[softname].exename;
            Debug.Log(delpath);
            if (System.IO.File.Exists(delpath))
            {
                System.IO.File.Delete(delpath);
            }
            if (System.IO.File.Exists(Application.persistentDataPath + "/softeware/" + softname + ".zip"))
            {
                System.IO.File.Delete(Application.persistentDataPath + "/softeware/" + softname + ".zip");
            }
        }
        delbtn.gameObject.SetActive(false);
    }


}
