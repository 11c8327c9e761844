using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using ZenFulcrum.EmbeddedBrowser;
using Xunit;

/// <summary>
/// Tests in one xUnit collection never run in parallel, and these rely on that because Player, the
/// engine and the back end's rate are shared static state.
/// </summary>
[Collection("launcher")]
public class BrowserTests
{
    /// <summary>
    /// Expected URLs are this string plus the page name and are compared exactly, so any change of
    /// host, port or query string fails the asserts.
    /// </summary>
    const string Pages = "http://127.0.0.1:8088/resloadFile/h5/";
    readonly StandIns standIns;
    public BrowserTests(StandIns standIns) { this.standIns = standIns; }

    static Browser Page() { return Player.Find("BrowserGUI").GetComponent<Browser>(); }
    /// <summary>
    /// Reads Button.enabled rather than interactable, so the history buttons count as off only when
    /// the component itself is disabled.
    /// </summary>
    static bool Enabled(string button) { return Player.Find(button).GetComponent<Button>().enabled; }

    [Fact]
    public void TheMenuBarHasAButtonPerEntryAndShowsTheHomePage()
    {
        standIns.Account("13833330001", string.Empty);
        Player.LogIn("13833330001");
        Transform bar = Player.Find("Menubar").transform;
        Assert.Equal(new[] { "主页", "课程中心", "班级相册", "APP下载" }, bar.Cast<Transform>().Select(t => t.name));
        Assert.Equal("menu_album", Player.Find("班级相册").GetComponent<Image>().sprite.name);
        Assert.Equal("menu_album_over", Player.Find("班级相册").GetComponent<Button>().spriteState.pressedSprite.name);
        Assert.Equal("主页", EventSystem.current.currentSelectedGameObject.name);
        Assert.Equal(Pages + "index.html", Page().Url);
        Assert.True(Page().IsLoaded);
    }

    [Fact]
    public void AMenuClickShowsTheCourseViewOrOpensItsPage()
    {
        standIns.Account("13833330002", string.Empty);
        Player.LogIn("13833330002");
        Assert.Null(Player.Find("U3DView"));
        Player.Do("click 课程中心");
        Assert.NotNull(Player.Find("U3DView"));
        Assert.Equal("课程中心", EventSystem.current.currentSelectedGameObject.name);
        Player.Do("click 班级相册");
        Assert.Null(Player.Find("U3DView"));
        Assert.Equal("班级相册", EventSystem.current.currentSelectedGameObject.name);
        Assert.Equal(Pages + "album.html?account=13833330002", Page().Url);
        Player.Do("click APP下载");
        Assert.Equal(Pages + "apps.html", Page().Url);
    }

    [Fact]
    public void BackForwardAndRefreshFollowTheHistory()
    {
        standIns.Account("13833330003", string.Empty);
        Player.LogIn("13833330003");
        Assert.False(Enabled("last"));
        Player.Do("click 班级相册");
        Player.Do("click APP下载");
        Assert.True(Enabled("last"));
        Assert.False(Enabled("next"));
        Player.Do("click last");
        Assert.Equal(Pages + "album.html?account=13833330003", Page().Url);
        // Trace: history is index, album, apps; one back gives album with next enabled, a second
        // back gives index with last disabled, and two forwards return to apps with next disabled.
        Assert.True(Enabled("next"));
        Player.Do("click last");
        Assert.Equal(Pages + "index.html", Page().Url);
        Assert.False(Enabled("last"));
        Player.Do("click next");
        Player.Do("click next");
        Assert.Equal(Pages + "apps.html", Page().Url);
        Assert.False(Enabled("next"));
        Player.Do("click 班级相册");
        // After the page is moved away by hand, refresh still gives the album page, and unlike the
        // menu click its URL carries no account query.
        Page().Url = "about:blank";
        Player.Do("click refresh");
        Assert.Equal(Pages + "album.html", Page().Url);
    }

    [Fact]
    public void TheAppPageJumpsThenDownloadsAPlainFileNameToTheDesktop()
    {
        standIns.Account("13833330004", string.Empty);
        Player.LogIn("13833330004");
        string apk = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "guzheng.apk");
        File.Delete(apk);
        Player.Do("click APP下载");
        Assert.Equal("the page has no function DownLoad\n", Player.Do("js DownLoad guzheng"));
        Player.Do("js JumpTo " + Pages + "app_guzheng.html");
        Assert.Equal(Pages + "app_guzheng.html", Page().Url);
        Player.Frames(1);
        // A name with a relative path step starts no download, so no download panel appears.
        Player.Do("js DownLoad ../guzheng");
        Assert.Null(Player.Find("download"));
        Player.Do("js DownLoad guzheng");
        Assert.True(Player.Until(() => File.Exists(apk) && Player.Find("download") == null));
        Assert.Equal(File.ReadAllBytes(standIns.ServerFile("files/resloadFile/softVersion/guzheng.apk")), File.ReadAllBytes(apk));
        Assert.Equal("http://127.0.0.1:8088/resloadFile/softVersion/", UIManager.GetInstance.H5url);

        // A 1 MiB file at 256 KB/s takes about four seconds, long enough for the stop click to
        // land while the slider is between start and end.
        File.WriteAllBytes(standIns.ServerFile("files/resloadFile/softVersion/big.apk"), new byte[1024 * 1024]);
        standIns.BackEnd.RateKBps = 256;
        try
        {
            Player.Do("js DownLoad big");
            Assert.True(Player.Until(() => Player.Find("slider").GetComponent<Slider>().value > 0));
            Player.Do("click h5stop");
            Assert.Null(Player.Find("download"));
            Assert.True(UIManager.GetInstance.h5isstop);
        }
        finally
        {
            // Reset even on failure, or every later test in the collection would download at the
            // throttled rate.
            standIns.BackEnd.RateKBps = 0;
        }
        File.Delete(apk);
        File.Delete(Path.Combine(Path.GetDirectoryName(apk), "big.apk"));
    }
}
