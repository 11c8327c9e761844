/*
 * On Awake, initialises the software-data manager and then the H5 manager, and hides the startup
 * panels. It then registers the DontDestory-tagged object under its own name, shows its jigouname
 * in the RegistName text and calls LoadSoft.
 */
using UnityEngine;
using XLua;
[Hotfix]
public class SoftController : MonoBehaviour {

    void Awake() {
        //开启软件下载数据管理
        SoftDataManager.GetInstance.Init();
        //开启下载管理
        H5Manager.GetInstance.Init();
        UIManager.GetInstance.SetViewFalse();
        UIManager.GetInstance.Members["normal"].SetActive(false);
        UIManager.GetInstance.Members["notices"].SetActive(false);
        UIManager.GetInstance.Members["bangzhu"].SetActive(false);
        UIManager.GetInstance.Members["shuangshi"].SetActive(false);
        UIManager.GetInstance.Members["download"].SetActive(false);
        UIManager.GetInstance.Members["gzts"].SetActive(false);
        // The tagged object must exist and carry DontDestoryData for the next three lines to work.
        GameObject obj = GameObject.FindGameObjectWithTag("DontDestory");
        UIManager.GetInstance.RegistMember(obj.name, obj);
        string jgname = obj.GetComponent<DontDestoryData>().jigouname;
        UIManager.GetInstance.Members["RegistName"].GetComponent<UnityEngine.UI.Text>().text = jgname;
        UIManager.GetInstance.LoadSoft();
    }
    
}
