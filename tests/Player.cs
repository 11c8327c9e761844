/*
 * Provides the shared test plumbing. StandIns starts the back-end and mail server once per
 * collection on a new temporary folder. Player starts the launcher in-process through Host, resets
 * its static state, steps frames and reads the UI. Every Unity log message is collected in
 * Player.Log so tests can search it, and Start clears that log. Parallel test runs are disabled,
 * because Player and the launcher's singletons are static.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using LitJson;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The back-end and mail stand-ins, started once in-process on a fresh data folder.</summary>
public sealed class StandIns : IDisposable
{
    public static readonly string Root = FindRoot();
    /// <summary>
    /// A new GUID per fixture gives each test run its own server data folder.
    /// </summary>
    public readonly string Folder = Path.Combine(Path.GetTempPath(), "launcher-tests-" + Guid.NewGuid().ToString("N"));
    public readonly BackEnd BackEnd;
    readonly MailServer mail;

    public StandIns()
    {
        string server = Path.Combine(Folder, "server");
        // Runs cert.sh under bash and waits for it to finish before either server starts; the mail
        // server then reads mail.pfx from the user profile.
        Process.Start(new ProcessStartInfo("bash", "\"" + Path.Combine(Root, "stubs/Server/cert.sh") + "\"") { UseShellExecute = false }).WaitForExit();
        BackEnd = new BackEnd(server, 8088) { RateKBps = 0 };
        BackEnd.Start();
        mail = new MailServer(server, 2525, Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".launcher-mail", "mail.pfx"));
        mail.Start();
    }

    static string FindRoot()
    {
        // Walks up from the test binary folder until a folder holds Launcher.slnx. TrimEnd('/')
        // stops GetDirectoryName from returning the same folder when the path ends in a slash.
        string dir = AppDomain.CurrentDomain.BaseDirectory;
        while (!File.Exists(Path.Combine(dir, "Launcher.slnx"))) dir = Path.GetDirectoryName(dir.TrimEnd('/'));
        return dir;
    }

    public string ServerFile(string relative) { return Path.Combine(BackEnd.DataFolder, relative); }

    /// <summary>Writes an account into the stand-in's data, as support would, with the courses it has opened.</summary>
    public void Account(string account, string hardnum, params string[] open)
    {
        JsonData all = JsonMapper.ToObject(File.ReadAllText(ServerFile("accounts.json")));
        JsonData a = new JsonData();
        // Uses the digits from index 7: for 13811110001 the name is 测试园0001.
        a["NAME"] = "测试园" + account.Substring(7);
        a["HARDNUM"] = hardnum;
        a["PC_PIC"] = string.Empty;
        a["OPEN"] = new JsonData();
        // SetJsonType makes OPEN an array even when no courses are passed.
        a["OPEN"].SetJsonType(JsonType.Array);
        foreach (string o in open) a["OPEN"].Add(o);
        // An existing entry under the same number is replaced.
        all[account] = a;
        File.WriteAllText(ServerFile("accounts.json"), all.ToJson());
    }

    public void Dispose()
    {
        BackEnd.Stop();
        mail.Stop();
    }
}

[CollectionDefinition("launcher")]
public class LauncherCollection : ICollectionFixture<StandIns> { }

/// <summary>Starts the program through the host, as a person would, and drives it.</summary>
public static class Player
{
    public static readonly List<string> Log = new List<string>();
    public static string Data;

    static Player()
    {
        // Messages other than plain Log are prefixed with their LogType, as in "Exception: ...",
        // which is what Logged("Exception") matches.
        Application.logMessageReceived += (text, stack, type) => { lock (Log) Log.Add(type == LogType.Log ? text : type + ": " + text); };
    }

    public static void Start(string data = null)
    {
        // Resets the engine, then clears every static _instance field in the launcher assembly, so
        // each singleton is built again on this start.
        EngineHost.Reset();
        foreach (Type t in typeof(LoginManager).Assembly.GetTypes())
        {
            FieldInfo f = t.GetField("_instance", BindingFlags.Static | BindingFlags.NonPublic);
            if (f != null) f.SetValue(null, null);
        }
        ComPort.notice = null;
        ComPort.noticetrue = ComPort.noticefalse = null;
        ComPort.strProtName = string.Empty;
        FieldInfo port = typeof(ComPort).GetField("sp", BindingFlags.Static | BindingFlags.NonPublic);
        // Closes a serial port left open by the previous run before dropping it, so this run can
        // open the device again.
        if (port.GetValue(null) != null) ((System.IO.Ports.SerialPort)port.GetValue(null)).Close();
        port.SetValue(null, null);
        lock (Log) Log.Clear();
        // Without data, a new temporary folder gives a first-run start; passing Player.Data
        // restarts on the same files.
        Data = data ?? Path.Combine(Path.GetTempPath(), "launcher-player-" + Guid.NewGuid().ToString("N"));
        Host.Start(StandIns.Root, Data);
    }

    public static void LogIn(string account, string data = null)
    {
        Start(data);
        // Waits, ignoring the result, until H5DataDic has entries, then types the account.
        Until(() => LoginManager.GetInstance.Members["DontDestory"].GetComponent<DontDestoryData>().H5DataDic.Count > 0);
        Host.Do("type account " + account);
        Host.Do("click loginbtn");
        Assert.True(Until(() => GameObject.Find("SoftController") != null), "the hall did not open");
        Frames(2);
    }

    public static void Frames(int n)
    {
        for (int i = 0; i < n; i++) EngineHost.Step();
    }

    /// <summary>Runs frames until the condition holds, for at most the given seconds.</summary>
    public static bool Until(Func<bool> condition, double seconds = 15)
    {
        // Checks the condition, then sleeps 5 ms and steps one frame per round, returning false
        // once more than the given seconds have passed.
        Stopwatch watch = Stopwatch.StartNew();
        while (!condition())
        {
            if (watch.Elapsed.TotalSeconds > seconds) return false;
            Thread.Sleep(5);
            EngineHost.Step();
        }
        return true;
    }

    public static string Do(string command) { return Host.Do(command); }
    public static GameObject Find(string name) { return Host.Find(name); }
    public static string Text(string name)
    {
        GameObject go = Find(name);
        // Returns null when no object has that name; a found object must carry a Text component.
        return go == null ? null : go.GetComponent<Text>().text;
    }
    /// <summary>
    /// Substring match over every collected message, taken under the same lock the log handler
    /// uses.
    /// </summary>
    public static bool Logged(string text) { lock (Log) return Log.Any(l => l.Contains(text)); }
    public static string File(string name) { return Path.Combine(Data, name); }
}
