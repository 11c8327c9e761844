/*
 * Keeps a local mylua.lua in step with the server copy and runs it in an xLua environment. Awake
 * compares the local file size with the remote size and starts a background download when they
 * differ or the file is missing. If no download was started, the script is required at once.
 * Otherwise Update waits for the thread's isDone flag and requires the script then, on the main
 * thread. LoadLua serves the file's text to xLua for the module name "mylua" only.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using UnityEngine;
using XLua;

[Hotfix]
public class LuaEnvironment : MonoBehaviour
{

    private LuaEnv luaenv;
    private string luapath;
    public float progress { get; private set; }
    private bool isStop;
    private bool isDone;
    private Thread thread;

    void Awake()
    {
        luapath = Application.persistentDataPath + "/Lua/";
        if (File.Exists(Application.persistentDataPath + "/Lua/mylua.lua"))
        {
            FileInfo fi = new FileInfo(Application.persistentDataPath + "/Lua/mylua.lua");
            long length = GetLength(AppTools.HttpAddress + "/resloadFile/softVersion/mylua.lua");
            // A failed length query (-1) or a zero length keeps the local file.
            if (length > 0 && fi.Length != length)
            {
                // The old file is deleted first because DownLoad resumes from the current file
                // length and would otherwise append to it.
                DeleteFile(Application.persistentDataPath + "/Lua/", "/mylua.lua");
                DownLoad(AppTools.HttpAddress + "/resloadFile/softVersion/mylua.lua", Application.persistentDataPath + "/Lua/", "mylua.lua");
            }
        }
        else
        {
            DownLoad(AppTools.HttpAddress + "/resloadFile/softVersion/mylua.lua", Application.persistentDataPath + "/Lua/", "mylua.lua");
        }

        luaenv = new LuaEnv();

        luaenv.AddLoader(LoadLua);

        // thread stays null only when no download was started; otherwise Update runs the script
        // once isDone is set.
        if (thread == null)
        {
            luaenv.DoString("require 'mylua'", "chunk", null);
        }
    }

    void Update()
    {
        if (isDone)
        {
            // Clearing the flag first makes the require run once per finished download.
            isDone = false;
            luaenv.DoString("require 'mylua'", "chunk", null);
        }
    }

    void OnDestroy()
    {
        if (luaenv != null)
        {
            luaenv.Dispose();
        }
        Close();
    }

    /// <summary>
    /// Returns null when the file can't be opened; path and name are joined with "//".
    /// </summary>
    public string LoadFile(string path, string name)
    {
        StreamReader sr = null;
        try
        {
            sr = File.OpenText(path + "//" + name);
        }
        catch (Exception e)
        {
            return null;
        }
        string str = sr.ReadToEnd();
        sr.Close();
        sr.Dispose();
        return str;
    }

    /// <summary>
    /// Uses the same resume scheme as HttpManager.DownLoad: writing starts at the file's current
    /// length, and a Range request fetches the rest.
    /// </summary>
    public void DownLoad(string url, string savePath, string filename)
    {
        isStop = false;
        thread = new Thread(() =>
        {
            if (!Directory.Exists(savePath))
            {
                Directory.CreateDirectory(savePath);
            }
            string filePath = savePath + filename;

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
    /// Returns the Content-Length of a HEAD response, or -1 on any WebException.
    /// </summary>
    private long GetLength(String url)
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

    public void Close()
    {
        isStop = true;
    }

    public void DeleteFile(string path, string name)
    {
        File.Delete(path + "//" + name);
    }

    /// <summary>
    /// The loader registered with xLua; returning null for other names lets xLua try its other
    /// loaders.
    /// </summary>
    byte[] LoadLua(ref string filename)
    {
        if (filename == "mylua")
        {
            string scriptText = LoadFile(luapath, "mylua.lua");
            return Encoding.UTF8.GetBytes(scriptText);
        }
        else
        {
            return null;
        }
    }
}
