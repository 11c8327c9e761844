/*
 * Drives the launcher through its login screen, checking notices, the hall opening, registration
 * against the back-end's accounts.json and codes.json, offline starts from cached files, the Lua
 * download, the loading animations and the window buttons. Each test starts the program afresh
 * with Player.Start or Player.LogIn. Passing Player.Data back in restarts on the same data folder,
 * so files written by the previous run are seen. StandIns is shared across the launcher
 * collection, so accounts written with standIns.Account stay in the server data for later tests.
 * Network failures come from ServerDown, which swaps the launcher's HttpAddress until it is
 * disposed.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using LitJson;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The collection name ties the class to the shared StandIns fixture. Parallel runs are disabled
/// for the assembly, so these tests run one at a time against Player's static state.
/// </summary>
[Collection("launcher")]
public class LoginTests
{
    readonly StandIns standIns;
    public LoginTests(StandIns standIns) { this.standIns = standIns; }

    [Fact]
    public void TestLuaLogsFromItsStart()
    {
        Player.Start();
        // The marker is absent right after Start and present after one frame, so it is logged
        // during the first frame rather than during Start itself.
        Assert.False(Player.Logged("C=8"));
        Player.Frames(1);
        Assert.True(Player.Logged("C=8"));
    }

    [Fact]
    public void LoginRefusesEmptyUnknownAndOtherMachineAccounts()
    {
        Player.Start();
        Player.Frames(1);
        // With the account field empty, the notice is set during the click itself, so no Until is
        // needed; the later checks wait because they depend on a server reply.
        Player.Do("click loginbtn");
        Assert.Equal("请输入账号！", Player.Text("notices"));
        Player.Do("type account 13900009999");
        Player.Do("click loginbtn");
        Assert.True(Player.Until(() => Player.Text("notices") == "账号不存在，请注册账号！"));
        Player.Do("type account 13800000002");
        Player.Do("click loginbtn");
        // The mismatch notice leaves the login panel up, which the status_login lookup confirms.
        Assert.True(Player.Until(() => Player.Text("notices") == "账号和硬盘号不符，请联系在线客服。"));
        Assert.NotNull(Player.Find("status_login"));
    }

    [Fact]
    public void LoginOpensTheHallAndTheNextStartFillsTheAccount()
    {
        // Writes the account with an empty HARDNUM and course 102 open before the program starts,
        // so the login below finds it on the server.
        standIns.Account("13811110001", string.Empty, "102");
        Player.Start();
        Player.Do("type account 13811110001");
        Player.Do("click loginbtn");
        // Collects every loadtitle text seen while polling, because the progress title changes
        // from frame to frame and the 50% step may show only briefly.
        HashSet<string> titles = new HashSet<string>();
        Assert.True(Player.Until(() =>
        {
            if (Player.Find("loadtitle") != null) titles.Add(Player.Text("loadtitle"));
            return GameObject.Find("SoftController") != null;
        }));
        Assert.Contains("登录成功，正在加载:50%", titles);
        Assert.Equal("测试园0001", Player.Text("RegistName"));
        // The logged-in account is kept on the DontDestoryData of the object tagged DontDestory.
        Assert.Equal("13811110001", GameObject.FindGameObjectWithTag("DontDestory").GetComponent<DontDestoryData>().account);
        // The first line pairs the account with the name standIns.Account wrote, joined by '|'.
        // For 13811110001 that name is 测试园 plus the digits from index 7, which gives 测试园0001.
        Assert.Equal("13811110001|测试园0001", File.ReadAllLines(Player.File("account.txt"))[0]);

        // Restarting on the same Data folder makes the login field fill from account.txt on the
        // first frame.
        Player.Start(Player.Data);
        Player.Frames(1);
        Assert.Equal("13811110001", Player.Text("logintext"));
    }

    [Fact]
    public void RegisterChecksEachFieldSendsTheCodeAndLandsInTheHall()
    {
        Player.Start();
        // Waits, for up to 15 seconds and ignoring the result, until no RegistPanle object is
        // found, then opens the register panel.
        Player.Until(() => Player.Find("RegistPanle") == null);
        Player.Do("click registbtn_open");
        Dropdown sheng = Player.Find("sheng").GetComponent<Dropdown>();
        // The dropdowns cascade: each choice refills the next list, with the 请选择 placeholder at
        // index 0. Picking index 2 therefore selects the second real entry at each level: 江苏省,
        // then 苏州市, then 姑苏区.
        Assert.Equal(new[] { "请选择", "北京市", "江苏省", "广东省" }, sheng.options.Select(o => o.text));
        Player.Do("pick sheng 2");
        Assert.Equal(new[] { "请选择", "南京市", "苏州市", "南通市" }, Player.Find("shi").GetComponent<Dropdown>().options.Select(o => o.text));
        Player.Do("pick shi 2");
        Assert.Equal(new[] { "请选择", "虎丘区", "姑苏区" }, Player.Find("xian").GetComponent<Dropdown>().options.Select(o => o.text));
        Player.Do("pick xian 2");

        // A seven-digit number fails the phone check before any code is sent.
        Player.Do("type zhanghao 1391111");
        Player.Do("click postcode");
        Assert.Equal("手机号码不正确！", Player.Text("tishi"));
        Player.Do("type zhanghao 13911110002");
        // 000000 is typed before any code has been sent, so register fails on the missing send and
        // not on the code's value.
        Player.Do("type yanzhengma 000000");
        Player.Do("type jigou 小太阳幼儿园");
        Player.Do("type dizhi 人民路5号");
        Player.Do("click registbtn");
        Assert.Equal("没有发送验证码，请发送验证码！", Player.Text("tishi"));

        Player.Do("click postcode");
        // After the send, the postcode button is gone and posttime counts down from 59 seconds.
        Assert.Null(Player.Find("postcode"));
        Assert.StartsWith("已发送，请59秒后再发送", Player.Text("posttime"));
        // Reads the code the back-end issued for this number from its codes.json, so the test can
        // type the value the server expects.
        string code = (string)JsonMapper.ToObject(File.ReadAllText(standIns.ServerFile("codes.json")))["13911110002"];
        Player.Do("click registbtn");
        // The field still holds 000000 while a real code now exists, so the mismatch notice is
        // shown.
        Assert.Equal("验证码输入错误，请检查验证码！", Player.Text("tishi"));
        Player.Do("type yanzhengma " + code);
        // With the code right, an empty jigou is rejected before the number is compared with the
        // one the code went to.
        Player.Do("type jigou ");
        Player.Do("click registbtn");
        Assert.Equal("机构名称必须填写！", Player.Text("tishi"));
        Player.Do("type jigou 小太阳幼儿园");
        // Changing the number after the send makes register refuse, because the code was sent to
        // 13911110002.
        Player.Do("type zhanghao 13911110003");
        Player.Do("click registbtn");
        Assert.Equal("注册手机号和验证码发送号码不符合！", Player.Text("tishi"));

        Player.Do("type zhanghao 13911110002");
        Player.Do("click registbtn");
        Assert.True(Player.Until(() => GameObject.Find("SoftController") != null));
        // Two more frames let the hall fill RegistName after SoftController appears.
        Player.Frames(2);
        Assert.Equal("小太阳幼儿园", Player.Text("RegistName"));
        JsonData account = JsonMapper.ToObject(File.ReadAllText(standIns.ServerFile("accounts.json")))["13911110002"];
        // The index-2 picks are stored as region codes 32, 3205 and 320508 under PROVINCE, CITY
        // and DISTRICT. Each code extends its parent's code.
        Assert.Equal("32", (string)account["PROVINCE"]);
        Assert.Equal("3205", (string)account["CITY"]);
        Assert.Equal("320508", (string)account["DISTRICT"]);
    }

    [Fact]
    public void ARegisterRequestThatFailsShowsTheErrorAndEnablesRegisterAgain()
    {
        Player.Start();
        Player.Until(() => Player.Find("RegistPanle") == null);
        Player.Do("click registbtn_open");
        Player.Do("pick sheng 2");
        Player.Do("pick shi 2");
        Player.Do("type zhanghao 13911110005");
        Player.Do("type jigou 小太阳幼儿园");
        Player.Do("type dizhi 人民路5号");
        Player.Do("click postcode");
        Player.Do("type yanzhengma " + (string)JsonMapper.ToObject(File.ReadAllText(standIns.ServerFile("codes.json")))["13911110005"]);
        // A local listener on port 8097 receives the requests from the register click.
        using (HttpListener server = new HttpListener())
        {
            // Answers the account check, then fails the register request.
            server.Prefixes.Add("http://127.0.0.1:8097/");
            server.Start();
            Task.Run(() =>
            {
                // Serves exactly two requests. A path ending in hasAccount.do gets a result of 01,
                // and any other path gets HTTP 500 with no body.
                for (int i = 0; i < 2; i++)
                {
                    HttpListenerContext c = server.GetContext();
                    byte[] body = Encoding.UTF8.GetBytes("{\"result\":\"01\"}");
                    if (c.Request.Url.AbsolutePath.EndsWith("hasAccount.do")) c.Response.OutputStream.Write(body, 0, body.Length);
                    else c.Response.StatusCode = 500;
                    c.Response.Close();
                }
            });
            // ServerDown points HttpAddress at the listener only while the click runs, then
            // restores the previous address.
            using (new ServerDown("http://127.0.0.1:8097/"))
                Player.Do("click registbtn");
        }
        // After the 500 response, the notice shows the network error, the register button is
        // enabled again and the registload overlay is gone.
        Assert.Equal("网络连接错误！", Player.Text("tishi"));
        Assert.True(Player.Find("registbtn").GetComponent<UnityEngine.UI.Button>().enabled);
        Assert.Null(Player.Find("registload"));
    }

    [Fact]
    public void TheMachineNumberDialogShowsAndCopiesIt()
    {
        Player.Start();
        Player.Frames(1);
        Assert.Null(Player.Find("Mac"));
        Player.Do("click openmac");
        string mac = Player.Text("mactext");
        // The machine number must be six upper-case hex pairs joined by dashes.
        Assert.Matches("^[0-9A-F]{2}(-[0-9A-F]{2}){5}$", mac);
        Player.Do("click copymac");
        // Copying puts the number on the Windows Forms clipboard and also closes the Mac dialog.
        Assert.Equal(mac, Clipboard.GetText());
        Assert.Null(Player.Find("Mac"));
    }

    [Fact]
    public void WithTheServerDownTheCachedCatalogMenuAndLocalBundleLoad()
    {
        // The first login, with the server up, writes softjson.txt and btn.txt into the data
        // folder.
        standIns.Account("13811110004", string.Empty, "101");
        Player.LogIn("13811110004");
        Assert.True(File.Exists(Player.File("softjson.txt")));
        Assert.True(File.Exists(Player.File("btn.txt")));
        // Deleting UnityCache leaves only the cached text files for the offline start below.
        Directory.Delete(Player.File("UnityCache"), true);
        using (new ServerDown())
        {
            Player.Start(Player.Data);
            Player.Frames(3);
            DontDestoryData dd = LoginManager.GetInstance.Members["DontDestory"].GetComponent<DontDestoryData>();
            // With the server unreachable, the four catalog entries and the four menu keys must
            // come from the files written by the earlier login. The test also waits for the
            // gz_loaded key in imglist.
            Assert.True(Player.Until(() => dd.imglist.ContainsKey("gz_loaded")));
            Assert.Equal(4, dd.SoftDataList.Count);
            Assert.Equal(new[] { "主页", "课程中心", "班级相册", "APP下载" }, dd.H5DataDic.Keys);
            Assert.Equal("正在注册，请稍等.....", LoginManager.GetInstance.Members["registloadtext"].GetComponent<Text>().text);
            Player.Do("click loginbtn");
            // The login click needs the server, so it reports the network error.
            Assert.True(Player.Until(() => Player.Text("notices") == "网络错误，请检查网络连接。"));
        }
    }

    [Fact]
    public void TheLuaFileIsDownloadedWhenMissingOrChangedAndRuns()
    {
        Player.Start();
        // A fresh Data folder has no Lua file, so the script is fetched, then run, and its printed
        // result appears in the log.
        Assert.True(Player.Until(() => Player.Logged("LUA: mylua 已运行: 3+5=8")));
        Assert.False(Player.Logged("Exception"));
        string lua = Player.File("Lua/mylua.lua");
        long size = new FileInfo(standIns.ServerFile("files/resloadFile/softVersion/mylua.lua")).Length;
        Assert.Equal(size, new FileInfo(lua).Length);
        // Overwriting the file with other content makes the next start replace it with the server
        // copy, so the old script never runs.
        File.WriteAllText(lua, "print('old')");
        Player.Start(Player.Data);
        Assert.True(Player.Until(() => Player.Logged("LUA: mylua 已运行: 3+5=8")));
        Assert.False(Player.Logged("LUA: old"));
        Assert.Equal(size, new FileInfo(lua).Length);
        // With the server down, the local file, which now matches the server copy, is run as it
        // is.
        using (new ServerDown())
        {
            Player.Start(Player.Data);
            Assert.True(Player.Until(() => Player.Logged("LUA: mylua 已运行: 3+5=8")));
        }
    }

    [Fact]
    public void TheLoadingAnimationsMove()
    {
        Player.Start();
        Player.Frames(1);
        Transform logo = Player.Find("logo_loading").transform, rotating = Player.Find("RoateLogo").transform;
        // Records the logo's position and the direction of the rotating logo's x axis, for
        // comparison after stepping.
        Vector3 before = logo.position, facing = rotating.rotation * new Vector3(1, 0, 0);
        Image yiwa = Player.Find("yiwa").GetComponent<Image>();
        HashSet<string> frames = new HashSet<string>();
        // Forty steps of 0.05 s, two seconds in all, must show at least 16 distinct sprite names
        // on yiwa; a null sprite counts as one entry.
        for (int i = 0; i < 40; i++)
        {
            EngineHost.Step(0.05f);
            frames.Add(yiwa.sprite == null ? null : yiwa.sprite.name);
        }
        Assert.True(frames.Count >= 16);
        Assert.NotEqual(before.y, logo.position.y);
        // The logo moves but stays 40 units from loadlogo, checked to two decimal places.
        Assert.Equal(40f, (logo.position - Player.Find("loadlogo").transform.position).magnitude, 2);
        Assert.NotEqual(facing.x, (rotating.rotation * new Vector3(1, 0, 0)).x);
    }

    [Fact]
    public void MinimizeCallsUser32AndQuitEndsTheProgram()
    {
        Player.Start();
        Player.Do("click minimize");
        // Minimizing must log nothing that mentions user32.dll or Window.
        Assert.False(Player.Logged("user32.dll") || Player.Logged("Window"));
        // Quit sets EngineHost.QuitRequested, which the test reads in place of the process ending.
        Assert.False(EngineHost.QuitRequested);
        Player.Do("click quit");
        Assert.True(EngineHost.QuitRequested);
    }
}
