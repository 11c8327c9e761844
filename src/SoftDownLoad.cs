/*
 * Drives one software download row. Update polls UIManager's progress entry under this object's
 * name and passes it to ProgressSlider, and a click on the row switches between pause and resume
 * through UIManager. The object's name is the software key, so it must match the keys in
 * progressdic, isdowndic and SoftDataList.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using XLua;
[Hotfix]
public class SoftDownLoad : MonoBase, IPointerClickHandler {
    public Image stop;
    public Text progress_notices;
    public Text progress;
    public Slider downslider;
    public Text power;
    public bool isdownload;
    Sprite stopimg;
    Sprite beginimg;
    /// <summary>
    /// Holds the last progress value received, which is written to OnDownload.txt on pause.
    /// </summary>
    float shuju = 0;

    // Use this for initialization
    void Start () {
        stopimg = Resources.Load<Sprite>("Soft/btn_pause");
        beginimg= Resources.Load<Sprite>("Soft/btn_start");
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // If the pause icon is showing, a download is running and the click pauses it; otherwise
        // the click resumes it.
        if (stop.sprite==stopimg)
        {
            stop.sprite = beginimg;
            if (isdownload)
            {
                UIManager.GetInstance.isdowndic[this.transform.name] = false;
                isdownload = false;
                progress_notices.text = "已暂停";
                // The saved line has the form name*progress; for example, a row paused at 0.25
                // writes name*0.25.
                SoftDataManager.GetInstance.CreateFile(Application.persistentDataPath, "OnDownload.txt", this.transform.name + "*" + shuju, false);
            }
        }
        else
        {
            stop.sprite = stopimg;
            isdownload = true;
            UIManager.GetInstance.isdowndic[this.transform.name] = true;
            UIManager.GetInstance.DownOrLoadBegin(this.transform.name);
            progress_notices.text = "下载中";
        }

    }
    /// <summary>
    /// pg below 1 is the download fraction, 1 up to 100 marks unzipping, and 100 or more marks
    /// completion.
    /// </summary>
    public void ProgressSlider(float pg) {
        shuju = pg;
        if (pg<1)
        {
            // For example, 0.4567 is shown as 45.67%.
            progress.text = (pg * 100).ToString("f2")+"%";
            downslider.value = pg;
        }
        else if (pg>=1&&pg<100f)
        {
            progress_notices.text = "正在解压缩";
            this.progress.gameObject.SetActive(false);
            this.stop.gameObject.SetActive(false);
        }
        else
        {
            power.text = string.Empty;
            this.power.gameObject.SetActive(true);
            this.transform.gameObject.SetActive(false);
            this.transform.parent.GetComponent<Button>().enabled = true;
            UIManager.GetInstance.CanelSelect();
            isdownload = false;
            // The install path is recorded and written to Download.txt only the first time, so
            // repeated completion ticks add no duplicates.
            if (!SoftDataManager.GetInstance.softpath.ContainsKey(this.transform.name))
            {
                SoftDataManager.GetInstance.softpath.Add(this.transform.name, SoftDataManager.GetInstance.SoftDataList[this.transform.name].installpath);
                SoftDataManager.GetInstance.CreateFile(Application.persistentDataPath, "Download.txt", this.transform.name + "*" + SoftDataManager.GetInstance.SoftDataList[this.transform.name].installpath, false);
                if (SoftDataManager.GetInstance.SoftDataList[this.transform.name].softflag== "GZ_JG")
                {
                    UIManager.GetInstance.Members["gzts"].SetActive(true);
                }
            }
        }
    }
    void Update() {
        if (isdownload)
        {
            if (UIManager.GetInstance.progressdic.ContainsKey(this.transform.name))
            {
                float pg = UIManager.GetInstance.progressdic[this.transform.name];
                ProgressSlider(pg);
            }
        }
    }
}
