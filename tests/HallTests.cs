/*
 * Checks the course hall: tests log in with accounts set through standIns, open the course list,
 * and follow tiles through their states by clicking tiles and dialog buttons. The checks read
 * texts and sprites of named objects, the record files OnDownload.txt, Download.txt and power.txt,
 * and the program folders under the library path. Some tests slow or stop the back end or rewrite
 * a served zip, and each puts it back in finally so later tests in the collection see the usual
 * server.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[Collection("launcher")]
public class HallTests
{
    readonly StandIns standIns;
    public HallTests(StandIns standIns) { this.standIns = standIns; }

    /// <summary>
    /// Looks for Softicon on the named object first and falls back to its parent, for tiles whose
    /// name sits on a child object.
    /// </summary>
    static Softicon Tile(string course)
    {
        return Player.Find(course).GetComponent<Softicon>() ?? Player.Find(course).transform.parent.GetComponent<Softicon>();
    }

    /// <summary>
    /// Course programs are looked for under this fixed library folder, passed through Player.File
    /// like the other data paths.
    /// </summary>
    static string Library(string folder) { return Player.File("G:/睿卡软件库(勿删)/" + folder); }

    static void OpenCourses()
    {
        Player.Do("click 课程中心");
        Player.Frames(2);
    }

    /// <summary>
    /// Both checks are needed: an installed tile shows an active power object with empty text,
    /// while a paused tile hides that object.
    /// </summary>
    static bool Installed(string course) { return Tile(course).power.text == string.Empty && Tile(course).power.gameObject.activeSelf; }

    static void Install(string course)
    {
        Player.Do("click " + course);
        Assert.True(Player.Until(() => Installed(course)), course + " was not installed");
    }

    [Fact]
    public void TheHallWorksOfflineFromPowerTxtAndWithoutItOffersToQuit()
    {
        standIns.Account("13822220001", string.Empty, "102");
        Player.LogIn("13822220001");
        Assert.Equal("测试园0001", Player.Text("RegistName"));
        Assert.Contains("\"OPEN_STATUS\":\"1\"", File.ReadAllText(Player.File("power.txt")));
        standIns.Account("13822220001", string.Empty, "101", "102");
        Player.LogIn("13822220001", Player.Data);
        OpenCourses();
        Install("美术启蒙");

        // The first pass restarts with the power.txt left by the online log-in and must come up
        // offline; the second deletes it and must offer to quit. The course installed before the
        // loop stays installed across both.
        foreach (bool withPower in new[] { true, false })
        {
            if (!withPower) File.Delete(Player.File("power.txt"));
            Player.Start(Player.Data);
            Player.Frames(1);
            Player.Do("click loginbtn");
            Assert.True(Player.Until(() => Player.Find("loadtitle") != null));
            // The server-down scope covers only the load up to SoftController appearing and the
            // two frames after it.
            using (new ServerDown())
            {
                Assert.True(Player.Until(() => GameObject.Find("SoftController") != null));
                Player.Frames(2);
            }
            if (withPower)
            {
                Assert.Equal("您当前处于离线状态，部分功能不可用！", Player.Text("notices_text"));
                Assert.Equal("测试园0001(离线)", Player.Text("RegistName"));
                OpenCourses();
                Assert.True(Installed("美术启蒙"));
                Assert.Equal("未下载", Tile("古筝课堂").power.text);
                // The back end is stopped so the launch is shown to need no server, and restarted
                // in finally so the second pass and later tests have it.
                standIns.BackEnd.Stop();
                try
                {
                    Player.Do("click 美术启蒙");
                    Assert.True(Player.Until(() => File.Exists(Library("art/launched.txt"))));
                }
                finally
                {
                    standIns.BackEnd.Start();
                }
            }
            else
            {
                Assert.Equal("您确定要关闭睿卡教学大厅？", Player.Text("content"));
                Player.Do("click shi");
                Assert.True(EngineHost.QuitRequested);
            }
        }
    }

    [Fact]
    public void TheCourseListShowsEachTileInItsState()
    {
        standIns.Account("13822220002", string.Empty, "101", "102", "104");
        Player.Start();
        // Record lines are name*value: 0.25 in OnDownload.txt shows as 25.00% with a paused
        // notice, and art in Download.txt marks 美术启蒙 as installed in folder art.
        File.WriteAllText(Player.File("OnDownload.txt"), "古筝课堂*0.25\n");
        File.WriteAllText(Player.File("Download.txt"), "美术启蒙*art\n");
        Player.LogIn("13822220002", Player.Data);
        OpenCourses();
        Assert.Equal(new[] { "机构软件", "园所软件" }, Player.Find("SoftList").GetComponentsInChildren<SoftType>().Select(t => t.softnametext.text));
        Softicon guzheng = Tile("古筝课堂");
        Assert.False(guzheng.power.gameObject.activeSelf);
        Assert.Equal("已暂停", Player.Text("progress_notices"));
        Assert.Equal("25.00%", Player.Text("progress"));
        Assert.Equal("btn_start", guzheng.download.GetComponent<SoftDownLoad>().stop.sprite.name);
        Assert.Equal(string.Empty, Tile("美术启蒙").power.text);
        Assert.Equal("art_loaded", Tile("美术启蒙").GetComponent<Image>().sprite.name);
        Assert.Equal("未授权", Tile("音乐律动").power.text);
        Assert.Equal("music_unloaded", Tile("音乐律动").GetComponent<Image>().sprite.name);
        Assert.Equal("未下载", Tile("创意编程").power.text);
    }

    [Fact]
    public void ADownloadPausesResumesFromTheBytesOnDiskThenUnzipsAndRecords()
    {
        standIns.Account("13822220003", string.Empty, "101");
        Player.LogIn("13822220003");
        OpenCourses();
        string zip = Player.File("softeware/古筝课堂.zip"), served = standIns.ServerFile("files/resloadFile/soft/guzheng.zip");
        // At 1024 KB/s the transfer is slow enough for the pause click to land after 20% and
        // before the end.
        standIns.BackEnd.RateKBps = 1024;
        try
        {
            Player.Do("click 古筝课堂");
            Assert.Equal("下载中", Player.Text("progress_notices"));
            Assert.True(Player.Until(() => UIManager.GetInstance.progressdic.ContainsKey("古筝课堂") && UIManager.GetInstance.progressdic["古筝课堂"] > 0.2f));
            Player.Do("click 古筝课堂");
            Assert.Equal("已暂停", Player.Text("progress_notices"));
            Assert.StartsWith("古筝课堂*0.", File.ReadAllText(Player.File("OnDownload.txt")));
            // Until with a condition that never holds just runs frames for 0.3 seconds before the
            // zip size is read; its false result is ignored.
            Player.Until(() => false, 0.3);
            long partial = new FileInfo(zip).Length;
            // Between 1 byte and one short of the served size: a partial file is left on disk for
            // the resume to continue from.
            Assert.InRange(partial, 1, new FileInfo(served).Length - 1);
            Player.Do("click 古筝课堂");
            Assert.Equal("下载中", Player.Text("progress_notices"));
        }
        finally
        {
            standIns.BackEnd.RateKBps = 0;
        }
        Assert.True(Player.Until(() => Installed("古筝课堂")));
        Assert.Equal(new FileInfo(served).Length, new FileInfo(zip).Length);
        Assert.True(File.Exists(Library("guzheng/GuzhengClass.exe")));
        // Completion records the course as name*folder in Download.txt, the same form the course
        // list test writes by hand.
        Assert.Contains("古筝课堂*guzheng", File.ReadAllLines(Player.File("Download.txt")));
        Assert.NotNull(Player.Find("gzts"));
    }

    [Fact]
    public void ACourseNotOpenedIsAskedForAgainAndDownloadsOnceOpened()
    {
        standIns.Account("13822220004", string.Empty);
        Player.LogIn("13822220004");
        OpenCourses();
        Player.Do("click 音乐律动");
        Assert.StartsWith("尊敬的用户，您的账号尚未开通该课程", Player.Text("notices_text"));
        Assert.Equal("未授权", Tile("音乐律动").power.text);
        Player.Do("click notices_close");
        Assert.Null(Player.Find("notices"));

        standIns.Account("13822220004", string.Empty, "103");
        Player.Do("click 音乐律动");
        Assert.Equal("已开通，正在下载！", Player.Text("notices_text"));
        Assert.Equal("下载中", Tile("音乐律动").power.text);
        Assert.True(Player.Until(() => Installed("音乐律动")));
    }

    [Fact]
    public void AnInstalledCourseStartsIsDownloadedAgainWhenDeletedAndOffersUpdates()
    {
        standIns.Account("13822220005", string.Empty, "102");
        Player.LogIn("13822220005");
        OpenCourses();
        Install("美术启蒙");
        string launched = Library("art/launched.txt");
        Player.Do("click 美术启蒙");
        // Launching is seen through launched.txt, which must hold the program name and argument
        // followed by a newline.
        Assert.True(Player.Until(() => File.Exists(launched) && File.ReadAllText(launched) == "ArtClass.exe PeldaZaOpen" + Environment.NewLine));

        Directory.Delete(Library("art"), true);
        Player.Do("click 美术启蒙");
        // Deleting the program folder makes the next click report the deletion and download again
        // instead of launching.
        Assert.Equal("美术启蒙文件被人为删除，系统将重新下载！", Player.Text("notices_text"));
        Assert.True(Player.Until(() => Installed("美术启蒙") && File.Exists(Library("art/ArtClass.exe"))));

        string served = standIns.ServerFile("files/resloadFile/soft/art.zip");
        byte[] original = File.ReadAllBytes(served);
        try
        {
            // The served zip grows by 100 bytes; that difference alone is enough to bring up the
            // update question.
            File.WriteAllBytes(served, original.Concat(new byte[100]).ToArray());
            Player.Do("click 美术启蒙");
            Assert.Equal("美术启蒙已有新版本，是否更新?", Player.Text("content"));
            // Declining launches the installed copy; accepting downloads again, and the new zip is
            // the original length plus 100.
            Player.Do("click fou");
            Assert.True(Player.Until(() => File.Exists(launched)));
            Player.Do("click 美术启蒙");
            Assert.Equal("美术启蒙已有新版本，是否更新?", Player.Text("content"));
            Player.Do("click shi");
            Assert.Null(Player.Find("debug(Clone)"));
            Assert.True(Player.Until(() => Installed("美术启蒙")));
            Assert.Equal(original.Length + 100, new FileInfo(Player.File("softeware/美术启蒙.zip")).Length);
        }
        finally
        {
            // Restores the served zip so later tests get the first version.
            File.WriteAllBytes(served, original);
        }
    }

    [Fact]
    public void DeletingAnInstalledCourseAsksFirstThenRemovesProgramAndZip()
    {
        standIns.Account("13822220006", string.Empty, "102");
        Player.LogIn("13822220006");
        OpenCourses();
        // Hovering shows the delete button only once the course is installed.
        Player.Do("enter 美术启蒙");
        Assert.Null(Player.Find("delbtn"));
        Install("美术启蒙");
        Player.Do("enter 美术启蒙");
        Assert.NotNull(Player.Find("delbtn"));
        Player.Do("click delbtn");
        Assert.Equal("确定要删除？删除操作不可逆，请谨慎操作！！！", Player.Text("content"));
        Assert.True(File.Exists(Library("art/ArtClass.exe")));
        Player.Do("click shi");
        Assert.False(File.Exists(Library("art/ArtClass.exe")));
        Assert.False(File.Exists(Player.File("softeware/美术启蒙.zip")));
        Assert.Null(Player.Find("delbtn"));
    }

    [Fact]
    public void TheHelpPanelsCloseTogether()
    {
        standIns.Account("13822220007", string.Empty);
        Player.LogIn("13822220007");
        Assert.Null(Player.Find("bangzhu"));
        Player.Do("click bangzhu_open");
        Player.Do("click shuangshi_open");
        // Closing the first help panel also closes the other panel opened after it.
        Player.Do("click bangzhu_close");
        Assert.Null(Player.Find("bangzhu"));
        Assert.Null(Player.Find("shuangshi"));
    }

    [Fact]
    public void TheVideoPanelSwapsButtonsFollowsThePlayerAndExits()
    {
        standIns.Account("13822220008", string.Empty);
        Player.LogIn("13822220008");
        UniversalMediaPlayer ump = Player.Find("VideoController").GetComponent<UniversalMediaPlayer>();
        Assert.Null(Player.Find("playbtn"));
        Player.Do("click pausebtn");
        Assert.Null(Player.Find("pausebtn"));
        Player.Do("click playbtn");
        Assert.NotNull(Player.Find("pausebtn"));
        // One 3-second frame is enough for the player position to move past zero.
        EngineHost.Step(3f);
        Slider slider = Player.Find("videoslider").GetComponent<Slider>();
        Assert.True(ump.Position > 0);
        Assert.Equal(ump.Position, slider.value);
        Player.Do("slide videoslider 0.9");
        // After sliding to 0.9, position and slider must still agree.
        Assert.Equal(ump.Position, slider.value);
        Player.Do("click exitvideo");
        Assert.Equal(string.Empty, ump.Path);
        Assert.Equal(0f, ump.Position);
        Assert.Null(Player.Find("videoimg"));
    }
}
