/*
 * Downloads files on background threads with resume support, unpacks zip downloads and fetches
 * course permissions from the server. DownLoad and DownLoad2 each ask GetLength for the remote
 * size with a HEAD request, then stream the missing bytes in 1024-byte chunks while updating
 * progress. DownLoad unzips a finished file and reports through a callback, while DownLoad2 writes
 * its progress into UIManager. Both use the same isStop, progress, isDone and thread fields, so
 * starting a second download resets the flags and replaces the handle of the first. HttpToPower
 * loads the account's permissions into SoftDataManager.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using UnityEngine;
using XLua;

[Hotfix]
public class HttpManager : MonoBase
{

    private static HttpManager _instance;
    /// <summary>
    /// Returns null until Awake has run on the component.
    /// </summary>
    public static HttpManager GetInstance
    {
        get
        {
            return _instance;
        }
    }

    public float zipprogress;
    public float progressOverall;

    /// <summary>
    /// Written by the download thread; the ratio of bytes on disk to the remote length, from 0 to
    /// 1.
    /// </summary>
    public float progress { get; private set; }
    /// <summary>
    /// Set by Close so the running loop stops at its next chunk.
    /// </summary>
    private bool isStop;
    public bool isDone { get; private set; }
    private Thread thread;

    void Awake()
    {
        _instance = this;
    }


    /// <summary>
    /// Resumes a partial zip: the file at savePath + softname + ".zip" is opened without
    /// truncation, so its length is the count of bytes already held, and the Range request starts
    /// there. savePath is concatenated directly, so it needs a trailing separator. Example: a
    /// 1,000-byte remote file with 400 bytes on disk fetches from byte 400, and progress climbs
    /// from 0.4 toward 1.
    /// </summary>
    public void DownLoad(string url, string savePath, string softname, string unzippath, Action<float, string> act)
    {
        isStop = false;
        progress = 0;
        isDone = false;
        thread = new Thread(() =>
        {
            if (!Directory.Exists(savePath))
            {
                Directory.CreateDirectory(savePath);
            }
            string filePath = savePath + softname + ".zip";

            FileStream fs = new FileStream(filePath, FileMode.OpenOrCreate, FileAccess.Write);
            long downLength = fs.Length;
            long length = GetLength(url);

            // GetLength gives -1 on failure; downLength is never negative, so neither branch below
            // runs, progress stays 0 and nothing is unzipped.
            if (length <= 0)
            {
                Debug.LogError("下载文件不存在或者路径有误！");
            }

            if (downLength < length)
            {
                fs.Seek(downLength, SeekOrigin.Begin);
                HttpWebRequest req = WebRequest.Create(url) as HttpWebRequest;
                req.AddRange((int)downLength);
                Stream stream = req.GetResponse().GetResponseStream();
                byte[] bArr = new byte[1024];
                int size = stream.Read(bArr, 0, bArr.Length);
                while (size > 0)
                {
                    if (isStop)
                    {
                        break;
                    }
                    // The download for softname is abandoned when isdowndic holds false for it; a
                    // missing key lets it continue.
                    if (UIManager.GetInstance.isdowndic.ContainsKey(softname))
                    {
                        if (UIManager.GetInstance.isdowndic[softname] == false)
                        {
                            break;
                        }
                    }
                    fs.Write(bArr, 0, size);
                    downLength += size;
                    // Example: 512 of 2,048 bytes gives 0.25; act receives this value on the
                    // download thread, not Unity's main thread.
                    progress = (float)downLength / length;
                    if (act != null)
                    {
                        act(progress, softname);
                    }
                    size = stream.Read(bArr, 0, bArr.Length);
                }

                stream.Close();
                stream.Dispose();
            }
            else if (length > 0)
            {
                progress = 1;
            }
            fs.Close();
            fs.Dispose();

            // Only a complete file is unzipped; a stopped or cancelled download leaves the partial
            // zip on disk for a later resume.
            if (progress >= 1)
            {
                isDone = true;
                Unzip(filePath, unzippath, softname);
            }
        });
        thread.IsBackground = true;
        thread.Start();
    }

    /// <summary>
    /// Downloads to savePath + softname + ".apk" when bz is "H5". Any existing file is deleted
    /// first, so unlike DownLoad it always starts at byte 0. Progress goes to
    /// UIManager.H5DownProgress, and UIManager.h5isstop cancels the loop.
    /// </summary>
    public void DownLoad2(string url, string savePath, string softname, string bz)
    {
        isStop = false;
        progress = 0;

        thread = new Thread(() =>
        {
            if (!Directory.Exists(savePath))
            {
                Directory.CreateDirectory(savePath);
            }
            string filePath = string.Empty;
            if (bz == "H5")
            {
                filePath = savePath + softname + ".apk";
            }

            if (File.Exists(filePath))
                File.Delete(filePath);

            FileStream fs = new FileStream(filePath, FileMode.OpenOrCreate, FileAccess.Write);
            long downLength = fs.Length;
            long length = GetLength(url);

            if (length <= 0)
            {
                Debug.LogError("下载文件不存在或者路径有误！");
            }

            if (downLength < length)
            {
                fs.Seek(downLength, SeekOrigin.Begin);
                HttpWebRequest req = WebRequest.Create(url) as HttpWebRequest;
                req.AddRange((int)downLength);
                Stream stream = req.GetResponse().GetResponseStream();
                byte[] bArr = new byte[1024];
                int size = stream.Read(bArr, 0, bArr.Length);
                while (size > 0)
                {
                    if (isStop)
                    {
                        break;
                    }
                    fs.Write(bArr, 0, size);
                    downLength += size;
                    progress = (float)downLength / length;
                    // h5isstop is read after the chunk is written, so the chunk that saw the flag
                    // is already on disk.
                    if (bz == "H5")
                    {
                        if (UIManager.GetInstance.h5isstop)
                        {
                            break;
                        }
                        UIManager.GetInstance.H5DownProgress = progress;
                    }
                    size = stream.Read(bArr, 0, bArr.Length);
                }

                stream.Close();
                stream.Dispose();
            }
            else
            {
                progress = 1;
            }
            fs.Close();
            fs.Dispose();

            if (progress >= 1)
            {
                isDone = true;
            }
        });
        thread.IsBackground = true;
        thread.Start();
    }

    /// <summary>
    /// Returns the Content-Length of a HEAD response, or -1 on any WebException such as a 404 or an
    /// unreachable host.
    /// </summary>
    public long GetLength(String url)
    {
        HttpWebRequest req = WebRequest.Create(url) as HttpWebRequest;
        req.Method = "HEAD";
        try
        {
            using (HttpWebResponse rsp = req.GetResponse() as HttpWebResponse)
                return rsp.ContentLength;
        }
        catch (WebException)
        {
            return -1;
        }
    }

    /// <summary>
    /// Only raises the flag; the thread sees it at the next loop check and still closes its
    /// streams.
    /// </summary>
    public void Close()
    {
        isStop = true;
    }

    /// <summary>
    /// Reads the whole zip into memory and extracts it under strUnZipPath with lzip. A return code
    /// of 1 is taken as success and sets the slider for softname to 100; other codes leave it
    /// unchanged. When called from DownLoad this runs on the download thread.
    /// </summary>
    public void Unzip(string strZipPath, string strUnZipPath, string softname)
    {
        if (!Directory.Exists(strUnZipPath))
        {
            Directory.CreateDirectory(strUnZipPath);

        }

        byte[] wzData;
        int rc = 0;
        int[] len = new int[1];
        int[] ind = new int[1];
        wzData = File.ReadAllBytes(strZipPath);
        rc = lzip.decompress_File(null, strUnZipPath + "/", len, wzData, ind);
        if (rc == 1)
        {
            UIManager.GetInstance.ProgressSlider(100, softname);
        }
    }

    public void FileToTxt(string path)
    {
    }

    /// <summary>
    /// 获取课程课件数据
    /// </summary>
    public bool HttpToPower()
    {
        // Sends FKEY and ACCOUNT to the course endpoint. A reply of "-1" from AppTools.HTTPS
        // counts as a failed request, and only result "01" returns true.
        string url = AppTools.HttpAddress + "project/pc/returnOpenClassToPC.do";
        string key = AppTools.getKey();
        DontDestoryData dd = UIManager.GetInstance.Members["DontDestory"].GetComponent<DontDestoryData>();
        string account = dd.account;

        StringBuilder sb = new StringBuilder();
        sb.Append("FKEY=" + key);
        sb.Append("&&ACCOUNT=" + account);//账号和id 任意一项传值
        string http_result = AppTools.HTTPS(url, sb.ToString(), string.Empty);
        if (http_result == "-1")    //http请求异常
        {
            return false;
        }

        PcJson result = JsonUtility.FromJson<PcJson>(http_result);
        string state = result.result;
        if (state == "01")
        {
            // SoftPower is cleared before refilling, so flags from an earlier call don't survive;
            // only entries with OPEN_STATUS "1" are added.
            SoftDataManager.GetInstance.SoftPower.Clear();
            for (int i = 0; i < result.pdList.Count; i++)
            {
                if (result.pdList[i].OPEN_STATUS == "1")
                {
                    SoftDataManager.GetInstance.SoftPower.Add(result.pdList[i].TYPE_FLAG);
                }
            }
            // The raw response is cached as power.txt under persistentDataPath.
            SoftDataManager.GetInstance.CreateFile(Application.persistentDataPath + "/", "power.txt", http_result, true);
            if (result.PC_PIC != null)
            {
                UrlToIamge(result.PC_PIC);
            }
            return true;
        }
        else if (state == "02")//课程信息返回为空
        {
            Debug.Log("课程信息返回为空！");
            UIManager.GetInstance.Notices("网络连接错误，获取课程失败，系统将自动关闭，请重新登录！");
        }
        else if (state == "03") // 获取数据错误
        {
            Debug.Log("获取数据错误！");
            UIManager.GetInstance.Notices("网络连接错误，获取课程失败，系统将自动关闭，请重新登录！");
        }
        else if (state == "04")//账号异常
        {
            UIManager.GetInstance.Notices("账号异常，获取课程失败，系统将自动关闭，请重新登录！");
        }
        else
        {
            UIManager.GetInstance.Notices("网络连接错误，获取课程失败，系统将自动关闭，请重新登录！");
        }
        return false;
    }

    public void UrlToIamge(string url)
    {
        UpImage head = UIManager.GetInstance.Members["head"].GetComponent<UpImage>();
        // Backslashes are normalised so the last '/' segment is the file name: "a\b\pic.png" gives
        // "pic.png", looked up under Head in persistentDataPath. A local copy is used if present;
        // otherwise the image is fetched from url.
        url = url.Replace("\\", "/");
        string[] parts = url.Split('/');
        string path = Application.persistentDataPath + "/Head/" + parts[parts.Length - 1];
        if (!File.Exists(path))
        {
            head.AddNetImage(url);
        }
        else
        {
            head.AddLocalImage(path);
        }
    }

    void OnDestroy()
    {
        // Stops a running download when the component is destroyed.
        Close();
    }
}
