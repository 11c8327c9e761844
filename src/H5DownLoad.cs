/*
 * Asks the server whether the account has an H5 address and stores it on UIManager. While isdown
 * is true, a slider mirrors UIManager's shared H5 download progress and its parent is hidden at
 * completion; nothing in this file sets isdown to true.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Text;

public class H5DownLoad : MonoBehaviour
{

    public Slider ss;
    public bool isdown;
    void Start() {
        ss.value = 0;
        string url = AppTools.HttpAddress + "project/pc/hasAccount.do";
        string fkey = AppTools.getKey();
        StringBuilder send = new StringBuilder();
        send.Append("FKEY=" + fkey);
        string sendJson = AppTools.HTTPS(url, send.ToString(), string.Empty);
        // A "-1" reply counts as a network failure: a notice is shown and no URL is stored.
        if (sendJson == "-1")
        {
            //网络开小差提示
            UIManager.GetInstance.Notices("网络连接错误！");
            return;
        }
        UrlJson urljson = JsonUtility.FromJson<UrlJson>(sendJson);
        if (urljson.result== "01")
        {
            UIManager.GetInstance.H5url = urljson.url;
        }

    }

    void Update() {
        if (isdown) {
            ss.value = UIManager.GetInstance.H5DownProgress;
            // Progress is a 0–1 fraction. At 1 the shared value is reset so the next download
            // starts the slider from 0.
            if (ss.value >= 1) {
                isdown = false;
                UIManager.GetInstance.H5DownProgress = 0;
                ss.value = 0;
                ss.transform.parent.gameObject.SetActive(false);
            }
        }
    }
}
public class UrlJson {
    public string result;
    public string url;
}
