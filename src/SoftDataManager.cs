/*
 * Locates, downloads and launches installed software packages described by SoftData entries. One
 * lazily created instance hooks IsSteup to the UI's download event and reads saved name*path pairs
 * from Download.txt. Init must copy the package tables from UIManager before IsSteup or CheckFiles
 * index them. CheckFiles checks the downloaded zip size and the install folder, searches it for
 * the package's executable, and either starts it or calls redown. On Windows, files live in a
 * folder on the first drive found among D, E, F and C.
 */
using System;
using System.IO;
using ES2;
using UnityEngine;
using XLua;
using System.Collections.Generic;
using System.Diagnostics;
using ICSharpCode.SharpZipLib.Zip;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;

[Hotfix(HotfixFlag.Stateless)]
public class SoftDataManager
{
    /// <summary>
    /// Package name to path, loaded from lines of Download.txt in the form "name*path". Lines
    /// without '*' are skipped, and a repeated name makes Add throw.
    /// </summary>
    public Dictionary<string, string> softpath;
    public Dictionary<string, ushort> softversion;
    public Dictionary<string, SoftData> SoftDataList;
    public List<string> SoftTypeList;
    public List<string> SoftPower;

    /// <summary>
    /// Passed as the command-line argument to every program started by OpenExe.
    /// </summary>
    public string openstring;
    /// <summary>
    /// Called by CheckFiles with code 2 when the zip size differs from the server's and code 1 when
    /// the install folder or executable is missing.
    /// </summary>
    public ReDownLoad redown;
    /// <summary>
    /// Drive root chosen in the constructor on Windows. It falls back to G:/ when none of D, E, F
    /// or C exists, and stays null on other platforms.
    /// </summary>
    public string panfu;
    public DeleZipFile dzf;

    private static SoftDataManager _instance;

    public SoftDataManager()
    {
        softpath = new Dictionary<string, string>();
        softversion = new Dictionary<string, ushort>();
        SoftPower = new List<string>();
        openstring = "PeldaZaOpen";
        // Reading UIManager.GetInstance here means the first access to SoftDataManager.GetInstance
        // needs UIManager ready.
        UIManager.GetInstance.DownOrLoadBegin += IsSteup;
        dzf += DeleZip;
        List<string> txt = LoadFile(Application.persistentDataPath, "Download.txt");
        if(txt != null && txt.Count>0)
        {
         foreach (var str in txt)
         {
          string[] infos = str.Split('*');
          if (infos.Length > 1)
          {
           softpath.Add(infos[0], infos[1]);
          }
         }
        }
        if (Application.platform == RuntimePlatform.WindowsPlayer ||
         Application.platform == RuntimePlatform.WindowsEditor)
        {
         if (Directory.Exists("D:/"))
         {
          panfu = "D:/";
         }
         else if (Directory.Exists("E:/"))
         {
          panfu = "E:/";
         }
         else if (Directory.Exists("F:/"))
         {
          panfu = "F:/";
         }
         else if (Directory.Exists("C:/"))
         {
          panfu = "C:/";
         }
         else
         {
          panfu = "G:/";
         }
        }
    }
    public void Init()
    {
        // These are the same collection objects held by UIManager's data holder, not copies, so
        // later changes there show up here.
        SoftDataList = UIManager.GetInstance.dontdate.SoftDataList;
        SoftTypeList = UIManager.GetInstance.dontdate.SoftTypeList;
    }
    /// <summary>
    /// Picks the unzip and save folders for the platform and starts the download with UIManager's
    /// progress slider as callback. On platforms other than Windows, Android and iOS, both paths
    /// stay empty.
    /// </summary>
    public void IsSteup(string softname)
    {
        Action<float, string> action = UIManager.GetInstance.ProgressSlider;

        string savepath = string.Empty;
        string unzippath = string.Empty;
        if (Application.platform == RuntimePlatform.WindowsPlayer ||
            Application.platform == RuntimePlatform.WindowsEditor)
        {
            unzippath = panfu + "睿卡软件库(勿删)/";
            savepath = Application.persistentDataPath + "/softeware/";
        }
        else if (Application.platform == RuntimePlatform.Android ||
                 Application.platform == RuntimePlatform.IPhonePlayer)
        {
            unzippath = Application.persistentDataPath + "/" + SoftDataList[softname].installpath;
            savepath = Application.persistentDataPath + "/" + SoftDataList[softname].savepath;
        }
        HttpManager.GetInstance.DownLoad(SoftDataList[softname].downpath, savepath, softname, unzippath, action);
    }

    public void DeleZip(string softname)
    {
        var path = Application.persistentDataPath + "/softeware/" + softname + ".zip";
        File.Delete(path);
    }

    public void CheckFiles(string softname, bool ischecked = true)
    {
        if (ischecked)
        {
            // Remote size of the package. A length of 0 or less skips the size check, so only a
            // known, differing size triggers redown with code 2.
            long length = HttpManager.GetInstance.GetLength(SoftDataList[softname].downpath);
            string path = Application.persistentDataPath + "/softeware/" + softname + ".zip";
            if (File.Exists(path))
            {
                FileInfo info = new FileInfo(path);

                if (length > 0 && info.Length != length)
                {
                    redown(softname, 2);
                    return;
                }
            }

        }
        string installpath = "/睿卡软件库(勿删)/" + SoftDataList[softname].installpath;
        DirectoryInfo dir = null;
        if (Application.platform == RuntimePlatform.WindowsPlayer ||
                     Application.platform == RuntimePlatform.WindowsEditor)
        {
            if (Directory.Exists(panfu + installpath))
            {
                dir = new DirectoryInfo(panfu + installpath);
            }
            else
            {
                redown(softname, 1);
                return;
            }
        }
        else if (Application.platform == RuntimePlatform.Android||Application.platform == RuntimePlatform.IPhonePlayer)
        {
            dir = new DirectoryInfo(Application.persistentDataPath + "/" + SoftDataList[softname].installpath);
        }
        // If dir is still null on another platform, this call fails.
        string exepath = Findexe(dir, installpath, softname);
        if (exepath != string.Empty)
        {
            // Uses the exe name up to the first dot. For example, "tool.exe" gives "tool", and a
            // running "tool" process stops a second launch.
            string processname = SoftDataList[softname].exename.Split('.')[0];
            var processes = Process.GetProcessesByName(processname);
            if (processes.Length >= 1)
            {
                return;
            }

            OpenExe(exepath);

        }
        else
        {
            redown(softname, 1);
        }
    }

    /// <summary>
    /// Depth-first search through the folder tree that returns the full path of the first file
    /// whose name equals the package's exename, or an empty string if none is found. Subfolders are
    /// searched as they come up in the listing, before any later files.
    /// </summary>
    public string Findexe(DirectoryInfo dirinfo, string path, string softname)
    {
        string exepath = string.Empty;
        FileSystemInfo[] fileinfo = dirinfo.GetFileSystemInfos();
        for (int i = 0; i < fileinfo.Length; i++)
        {
            if (fileinfo[i] is DirectoryInfo)
            {
                exepath = Findexe((DirectoryInfo)fileinfo[i], System.IO.Path.Combine(path, fileinfo[i].Name), softname);
                if (exepath != string.Empty)
                {
                    break;
                }
            }
            else
            {
                if (fileinfo[i].Name == SoftDataList[softname].exename)
                {
                    exepath = fileinfo[i].FullName;
                    break;
                }
            }
        }
        return exepath;
    }

    public void OpenExe(string softexepath)
    {
        // The using block only releases the Process object; the started program keeps running.
        using (Process process = Process.Start(softexepath, openstring))
        {
        }
    }

    public void RepairFile(string softname)
    {

    }
    /// <summary>
    /// Created on first access, not thread-guarded, and never reset.
    /// </summary>
    public static SoftDataManager GetInstance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new SoftDataManager();
            }
            return _instance;
        }

    }

    /// <summary>
    /// With bz true the file is replaced by this single line; otherwise the line is appended, and
    /// the file is created if it does not exist.
    /// </summary>
    public void CreateFile(string path, string name, string info,bool bz=false)
    {
        if (bz)
        {
            if (File.Exists(path + "//" + name))
            {
                File.Delete(path + "//" + name);
            }
        }
        FileInfo fileInfo = new FileInfo(path + "//" + name);
        StreamWriter sw;
        if (!fileInfo.Exists)
        {
            sw = fileInfo.CreateText();
        }
        else
        {
            sw = fileInfo.AppendText();
        }
        sw.WriteLine(info);
        sw.Close();
        sw.Dispose();
    }
    /// <summary>
    /// Returns all lines of the file, or null if opening it throws. The constructor depends on this
    /// null to skip a missing Download.txt.
    /// </summary>
    public List<string> LoadFile(string path,string name)
    {
        StreamReader sr = null;
        try
        {
            sr = File.OpenText(path + "//" + name);
        }
        catch (Exception)
        {
            return null;
        }
        List<string> arry = new List<string>();
         
                string line;
                while ((line = sr.ReadLine()) != null)
                {
                    arry.Add(line);
                }
                sr.Close();
                sr.Dispose();
        return arry;
    }
    public void DeleteFile(string path, string name)
    {
        File.Delete(path + "//" + name);
    }

    /// <summary>
    /// The int is the reason code passed by CheckFiles: 1 means not installed and 2 means a size
    /// mismatch.
    /// </summary>
    public delegate void ReDownLoad(string recname, int bz);
    public delegate void DeleZipFile(string softname);
}
