/*
 * Keeps one persistent object holding shared startup data: a sprite table from an image asset
 * bundle, a table of software entries with their type labels, and a table of menu button entries.
 * Awake starts three coroutines. Each HTTP coroutine makes one request. On an "01" reply it adds
 * entries keyed by name and saves the whole table as JSON under the persistent data path. On a
 * "-1" reply it rebuilds the table from that saved file instead. The image coroutine tries a
 * versioned download of the bundle, falls back to a copy in streaming assets, and on both paths
 * hides the registration loading widgets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
/// <summary>
/// Shape of the software query reply as read by JsonUtility, whose field names must match the
/// reply's keys exactly.
/// </summary>
[Serializable]
public class SoftInfoJson
{
    public string result;
    public List<softList> softList;
}
/// <summary>
/// Saved form of SoftDataList: JsonUtility cannot serialize a Dictionary, so keys and values go
/// into parallel lists where SoftDataKey[i] pairs with SoftDataValue[i].
/// </summary>
[Serializable]
public class SoftFileJson
{
    public List<string> SoftTypeList = new List<string>();
    public List<string> SoftDataKey=new List<string>();
    public List<SoftData> SoftDataValue=new List<SoftData>();
}
[Serializable]
public class BtnJson
{
    public string result;
    public List<H5DataJson> menuList;
}
/// <summary>
/// Saved form of H5DataDic, using the same parallel-list pairing by index as SoftFileJson.
/// </summary>
[Serializable]
public class MenuJson
{
    public List<string> menukey = new List<string>();
    public List<H5Data> menuvalue = new List<H5Data>();
}
[XLua.Hotfix]
public class DontDestoryData :MonoBase
{
    public string jigouname = string.Empty;
    public string account= string.Empty;
    /// <summary>
    /// Sprites keyed by sprite name; created in Awake before LoadImg starts, and the first sprite
    /// seen with a given name is the one kept.
    /// </summary>
    public Dictionary<string, Sprite> imglist;

    /// <summary>
    /// Held so OnDestroy can unload the bundle later.
    /// </summary>
    AssetBundle img;
    /// <summary>
    /// Menu entries keyed by button name, filled by BtnHttp or read back from btn.txt.
    /// </summary>
    public Dictionary<string, H5Data> H5DataDic = new Dictionary<string, H5Data>();

    /// <summary>
    /// Software entries keyed by software name, filled by SoftInfoHttp or read back from
    /// softjson.txt.
    /// </summary>
    public Dictionary<string, SoftData> SoftDataList = new Dictionary<string, SoftData>();
    public List<string> SoftTypeList=new List<string>();
    void Awake()
    {
        imglist = new Dictionary<string, Sprite>();
        StartCoroutine(LoadImg());
        // Keeps this object and its tables alive across scene loads, so later scenes read the same
        // data.
        DontDestroyOnLoad(this);
        // Started by name because the coroutine stops itself with StopCoroutine using the same
        // string, which only matches coroutines started from a string.
        StartCoroutine("SoftInfoHttp");
        StartCoroutine("BtnHttp");
    }
    /// <summary>
    /// 加载包
    /// </summary>
    public void loadimgfile()
    {
        // Fallback used by LoadImg when the download fails: loads the bundle shipped in streaming
        // assets synchronously.
        img = AssetBundle.LoadFromFile(Application.streamingAssetsPath + "/AssetBundle/img.ab");
        Sprite[] sprites = img.LoadAllAssets<Sprite>();
        for (int i = 0; i < sprites.Length; i++)
        {
            if (!imglist.ContainsKey(sprites[i].name))
            {
                imglist.Add(sprites[i].name, sprites[i]);
            }
        }
    }
    IEnumerator SoftInfoHttp()
    {
        string uri = AppTools.HttpAddress + "/project/version/querySoftInfo.do";
        string key = AppTools.getKey();
        StringBuilder param = new StringBuilder();
        param.Append("FKEY=" + key);
        string httpconment = string.Empty;
        string result = string.Empty;
        while (true)
        {
            // Waits one frame before the request; the loop body always ends at the break, so only
            // one request is made.
            yield return null;
            httpconment = AppTools.HTTPS(uri, param.ToString(),string.Empty);
            // A "-1" from AppTools.HTTPS is handled as no connection, and the table is restored
            // from the last saved softjson.txt.
            if (httpconment == "-1")
            {
                LoadFromFlie();
                StopCoroutine("SoftInfoHttp");
            }
            else
            {
                SoftInfoJson infojson = JsonUtility.FromJson<SoftInfoJson>(httpconment);
                result = infojson.result;
                if (result == "02")
                {
                    StopCoroutine("SoftInfoHttp");
                }
                else if (result == "04")
                {
                    Debug.Log("key值参数错误");
                    StopCoroutine("SoftInfoHttp");
                }
                else if (result == "01")
                {
                    // For each entry, PROJECT_TYPE "1" selects the first type label and any other
                    // value the second; each label is added to SoftTypeList only once.
                    for (int i = 0; i < infojson.softList.Count; i++)
                    {
                        SoftData data = new SoftData();
                        // int.Parse needs TYPE_FLAG to be a whole-number string; any other value
                        // throws and ends the coroutine.
                        data.id = int.Parse(infojson.softList[i].TYPE_FLAG);
                        data.softtype = infojson.softList[i].PROJECT_TYPE == "1" ? "园所软件" : "机构软件";
                        if(!SoftTypeList.Contains(data.softtype))
                        {
                            SoftTypeList.Add(data.softtype);
                        }
                        data.softname = infojson.softList[i].PROJECT_NAME;
                        data.softflag = infojson.softList[i].PROJECT_FLAG;
                        data.downpath = infojson.softList[i].FILE_PATH;
                        data.savepath = infojson.softList[i].SAVE_PATH;
                        data.installpath = infojson.softList[i].INSTALL_PATH;
                        data.loadedimg = infojson.softList[i].LOADEDIMG;
                        data.unloadimg = infojson.softList[i].UNLOADEDIMG;
                        data.exename = infojson.softList[i].EXENAME;
                        // When names repeat, the first entry is kept and later ones are dropped.
                        if (!SoftDataList.ContainsKey(data.softname))
                        {
                            SoftDataList.Add(data.softname, data);
                        }                  
                    }
                    //写入文件
                    SoftFileJson softFileJson = new SoftFileJson();
                    foreach (KeyValuePair<string, SoftData> item in SoftDataList)
                    {
                        softFileJson.SoftDataKey.Add(item.Key);
                        softFileJson.SoftDataValue.Add(item.Value);
                    }
                    softFileJson.SoftTypeList = SoftTypeList;
                    string json=JsonUtility.ToJson(softFileJson);
                    WirteToFile(json);
                }
            }
            break;
        }
    }
    /// <summary>
    /// bz picks the file: "soft" writes softjson.txt, "btn" writes btn.txt, and any other value
    /// writes nothing.
    /// </summary>
    void WirteToFile(string json,string bz= "soft")
    {
        if(bz == "soft")
        {
            LoginManager.GetInstance.CreateFile(Application.persistentDataPath + "/", "softjson.txt", json);
        }
        else if(bz == "btn")
        {
            LoginManager.GetInstance.CreateFile(Application.persistentDataPath + "/", "btn.txt", json);
        }
    }
    /// <summary>
    /// Reverse of the save step. It parses the first string returned by LoadFile and pairs keys
    /// with values by index. Nothing happens if the file is absent. Add throws if a key is already
    /// present.
    /// </summary>
    void LoadFromFlie(string bz = "soft")
    {
        if (bz == "soft")
        {
            if (File.Exists(Application.persistentDataPath + "/softjson.txt"))
            {
                List<string> json = LoginManager.GetInstance.LoadFile(Application.persistentDataPath + "/", "softjson.txt");
                SoftFileJson fileJson =JsonUtility.FromJson<SoftFileJson>(json[0]);
                for (int i = 0; i < fileJson.SoftDataKey.Count; i++)
                {
                    SoftDataList.Add(fileJson.SoftDataKey[i], fileJson.SoftDataValue[i]);
                }
                // Replaces the list object with the loaded one rather than merging into it.
                SoftTypeList = fileJson.SoftTypeList;
            }                   
        }
        else if (bz == "btn")
        {
            if (File.Exists(Application.persistentDataPath + "/btn.txt"))
            {
                List<string> json = LoginManager.GetInstance.LoadFile(Application.persistentDataPath + "/", "btn.txt");
                MenuJson fileJson = JsonUtility.FromJson<MenuJson>(json[0]);
                for (int i = 0; i < fileJson.menukey.Count; i++)
                {
                    H5DataDic.Add(fileJson.menukey[i], fileJson.menuvalue[i]);
                }              
            }
        }
 
    }

    /// <summary>
    /// Same flow as SoftInfoHttp, applied to the menu query with PROJECT_FLAG added to the request,
    /// saving to btn.txt.
    /// </summary>
    IEnumerator BtnHttp()
    {
        string uri = AppTools.HttpAddress + "/project/version/queryMenuForProject.do";
        string key = AppTools.getKey();
        StringBuilder param = new StringBuilder();
        param.Append("FKEY=" + key);
        param.Append("&PROJECT_FLAG=PC_JXDT");
        string httpconment = string.Empty;
        string result = string.Empty;
        while (true)
        {
            yield return null;
            httpconment = AppTools.HTTPS(uri, param.ToString(),string.Empty);
            if (httpconment == "-1")
            {
                LoadFromFlie("btn");
                StopCoroutine("BtnHttp");
            }
            else
            {
                BtnJson infojson = JsonUtility.FromJson<BtnJson>(httpconment);
                result = infojson.result;
                if (result == "02")
                {
                    StopCoroutine("BtnHttp");
                }
                else if (result == "04")
                {
                    Debug.Log("key值参数错误");
                    StopCoroutine("BtnHttp");
                }
                else if (result == "01")
                {
                    for (int i = 0; i < infojson.menuList.Count; i++)
                    {
                        // H5Data is filled field by field without new, which compiles only for a
                        // struct, so every field must be assigned before data is used.
                        H5Data data;
                        // id is the entry's position in this reply; for example, the third menu
                        // entry gets id 2.
                        data.id = i;
                        data.btn_name= infojson.menuList[i].MENU_NAME;
                        data.btn_image= infojson.menuList[i].MENU_IMAGE;
                        data.btn_over_image= infojson.menuList[i].MENU_OVER_IMAGE;
                        data.url= infojson.menuList[i].MENU_URL;
                        data.type= infojson.menuList[i].MENU_TYPE;
                        if (!H5DataDic.ContainsKey(data.btn_name))
                        {
                            H5DataDic.Add(data.btn_name, data);
                        }
                    }
                    //写入文件
                    MenuJson menuFileJson = new MenuJson();
                    foreach (KeyValuePair<string, H5Data> item in H5DataDic)
                    {
                        menuFileJson.menukey.Add(item.Key);
                        menuFileJson.menuvalue.Add(item.Value);
                    }
                    string json = JsonUtility.ToJson(menuFileJson);
                    WirteToFile(json,"btn");
                }
            }
            break;
        }
    }

    IEnumerator LoadImg()
    {
        // The sum rises by one each day within a year, so each day requests a new cache version
        // and forces a fresh download. On days when the sum is divisible by 10, the whole cache is
        // cleared first.
        var ver = System.DateTime.Now.Year + System.DateTime.Now.DayOfYear;
        if(ver%10==0)
        {
            Caching.ClearCache();
        }
        string uri = AppTools.HttpAddress  + "/resloadFile/pcsupper/img.ab";
        // Uses the cached bundle if one with this version exists, otherwise downloads it.
        WWW www = WWW.LoadFromCacheOrDownload(uri, ver);
        yield return www;
        // On error the local bundle is loaded instead; both branches reset the same three
        // registration widgets through LoginManager.Members.
        if(!string.IsNullOrEmpty(www.error))
        {
            LoginManager.GetInstance.Members["registloadtext"].GetComponent<Text>().text = "正在注册，请稍等.....";
            LoginManager.GetInstance.Members["registload"].SetActive(false);
            LoginManager.GetInstance.Members["RegistPanle"].SetActive(false);
            loadimgfile();
        }
        else
        {
            img = www.assetBundle;
            Sprite[] sprites = img.LoadAllAssets<Sprite>();
            for (int i = 0; i < sprites.Length; i++)
            {
                if (!imglist.ContainsKey(sprites[i].name))
                {
                    imglist.Add(sprites[i].name, sprites[i]);
                }
            }
            LoginManager.GetInstance.Members["registloadtext"].GetComponent<Text>().text = "正在注册，请稍等.....";
            LoginManager.GetInstance.Members["registload"].SetActive(false);
            LoginManager.GetInstance.Members["RegistPanle"].SetActive(false);
        }       
    }
    /// <summary>
    /// Unload(false) frees the bundle while sprites already placed in imglist stay usable.
    /// </summary>
    void OnDestroy()
    {
        img.Unload(false);
    }
}
