// The two scenes and four prefabs, built in code: just the objects, names, components and
// button wiring that the scripts look up or that a user clicks.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using ZenFulcrum.EmbeddedBrowser;

public static class Scenes
{
    /// <summary>
    /// Scene numbers and prefab path strings are the keys under which EngineHost is given these
    /// builders. Host.Start loads scene 0 right after this.
    /// </summary>
    public static void Register()
    {
        EngineHost.RegisterScene(0, Login);
        EngineHost.RegisterScene(1, Hall);
        EngineHost.RegisterPrefab("Prefab/debug", Dialog);
        EngineHost.RegisterPrefab("Prefab/btn", MenuButton);
        EngineHost.RegisterPrefab("Prefab/type", SoftTypeRow);
        EngineHost.RegisterPrefab("Prefab/softicon", SoftIcon);
    }

    /// <summary>
    /// The components are added when the object is created, and with a null parent the object sits
    /// at the root of the scene.
    /// </summary>
    static GameObject Go(string name, Transform parent, params Type[] types)
    {
        GameObject go = new GameObject(name, types);
        if (parent != null) go.transform.SetParent(parent);
        return go;
    }

    static Text Label(string name, Transform parent, string text, params Type[] types)
    {
        // Text is always the first type in the list, so GetComponent<Text> returns the label, and
        // any extra types ride on the same object.
        Text t = Go(name, parent, new[] { typeof(Text) }.Concat(types).ToArray()).GetComponent<Text>();
        t.text = text;
        return t;
    }

    static Button Btn(string name, Transform parent, UnityAction click, params Type[] types)
    {
        Button b = Go(name, parent, new[] { typeof(Image), typeof(Button) }.Concat(types).ToArray()).GetComponent<Button>();
        // A null click adds no listener. The hall's head button uses this so its listener can be
        // added once its UpImage exists.
        if (click != null) b.onClick.AddListener(click);
        return b;
    }

    static InputField Field(string name, Transform parent, string textName, params Type[] types)
    {
        InputField f = Go(name, parent, new[] { typeof(Image), typeof(InputField) }.Concat(types).ToArray()).GetComponent<InputField>();
        // When textName follows the pattern name + "_text", the text child gets no extra types.
        // Otherwise it gets them too: Field("zhanghao", …, "zhanghao_text", lb) gives a plain Text
        // child, while Field("account", …, "logintext", lb) gives logintext both Text and
        // LoginBehvious.
        f.textComponent = Label(textName, f.transform, string.Empty, textName == name + "_text" ? new Type[0] : types);
        return f;
    }

    static Dropdown Drop(string name, Transform parent, params Type[] types)
    {
        Dropdown d = Go(name, parent, new[] { typeof(Image), typeof(Dropdown) }.Concat(types).ToArray()).GetComponent<Dropdown>();
        // The caption label is named after the dropdown, as in "sheng_caption", and gets no extra
        // types.
        d.captionText = Label(name + "_caption", d.transform, string.Empty);
        return d;
    }

    static void Login()
    {
        Type lb = typeof(LoginBehvious);
        // Canvas is a plain parent object with no components, used only to group the scene's
        // objects.
        Transform canvas = Go("Canvas", null).transform;
        // The LoginManager is created first because the buttons below bind its instance methods as
        // listeners.
        LoginManager lm = Go("LoginManager", canvas, typeof(LoginManager)).GetComponent<LoginManager>();
        // This object sits at the root rather than under Canvas and carries the DontDestory tag
        // together with DontDestoryData.
        GameObject keep = Go("DontDestory", null, typeof(DontDestoryData), lb);
        keep.tag = "DontDestory";

        Transform login = Go("login", canvas, lb).transform;
        Field("account", login, "logintext", lb);
        Btn("loginbtn", login, lm.LoginCheck);
        Btn("registbtn_open", login, lm.RegistPanle);
        Btn("openmac", login, lm.OpenMac);
        Btn("qq", login, lm.OpenQQ);
        Btn("keyboard", login, lm.xiaojianpan);
        Label("status_login", login, "登录", lb);
        Transform loading = Go("status_loading", login, lb).transform;
        Label("loadtitle", loading, string.Empty, lb);
        Go("smile", loading, typeof(Image), typeof(GUIAni)).GetComponent<GUIAni>().anibz = "smile";
        Go("yiwa", login, typeof(Image), typeof(GUIAni)).GetComponent<GUIAni>().anibz = "yiwa";
        Label("usename", login, string.Empty, lb);
        Label("useacount", login, string.Empty, lb);
        Label("notices", login, string.Empty, lb);

        // The panel holds both LoginBehvious and Regist, and its buttons bind to that same Regist
        // instance.
        Transform regist = Go("RegistPanle", canvas, lb, typeof(Regist)).transform;
        Regist rg = regist.GetComponent<Regist>();
        Field("zhanghao", regist, "zhanghao_text", lb);
        Btn("postcode", regist, rg.PostCode, lb);
        Label("posttime", regist, string.Empty, lb);
        Field("yanzhengma", regist, "yanzhengma_text", lb);
        Field("jigou", regist, "jigou_text", lb);
        Drop("sheng", regist, lb);
        Drop("shi", regist, lb);
        Drop("xian", regist, lb);
        Field("dizhi", regist, "dizhi_text", lb);
        Btn("registbtn", regist, rg.OnRegistBtn, lb);
        Label("tishi", regist, string.Empty, lb);
        Transform registload = Go("registload", regist, lb).transform;
        Label("registloadtext", registload, string.Empty, lb);
        Go("TwoDropDown", regist, typeof(TwoDropDown));
        // regist_return hangs under Canvas, not under RegistPanle, so deactivating the panel does
        // not hide it.
        Btn("regist_return", canvas, lm.CloseRegistPanle, lb);

        Transform mac = Go("Mac", canvas, lb, typeof(MacScript)).transform;
        MacScript ms = mac.GetComponent<MacScript>();
        // The MacScript's mac field points at the mactext label created under the same panel.
        ms.mac = Label("mactext", mac, string.Empty);
        Btn("copymac", mac, ms.FuzhiMac);
        Btn("closemac", mac, lm.CloseMac);

        Go("loadlogo", canvas, lb);
        // The two logos sit at y 0 and y -100, and each LoadAround object sits 40 units to the
        // right of its logo.
        Go("loadlogo1", canvas, lb).transform.position = new Vector3(0, -100, 0);
        Go("logo_loading", canvas, typeof(LoadAround)).transform.position = new Vector3(40, 0, 0);
        Go("logo_loading1", canvas, typeof(LoadAround)).transform.position = new Vector3(40, -100, 0);
        Go("RoateLogo", canvas, typeof(RoateLogo));
        Go("LuaEnvironment", canvas, typeof(LuaEnvironment));
        Go("TestLua", canvas, typeof(TestLua));
        Transform min = Go("MinOrQuit", canvas, typeof(MinOrQuit)).transform;
        // Both buttons bind to the MinOrQuit component on their parent object.
        Btn("minimize", min, min.GetComponent<MinOrQuit>().OnClickMinimize);
        Btn("quit", min, min.GetComponent<MinOrQuit>().ExitBtn);
    }

    static void Hall()
    {
        Type ub = typeof(UIBehviour);
        // One object carries the Camera, ComPort and SocketManager, and the MainCamera tag lets
        // Camera.main and tag lookups find it.
        GameObject camera = Go("Main Camera", null, typeof(Camera), typeof(ComPort), typeof(SocketManager));
        camera.tag = "MainCamera";
        Transform canvas = Go("Canvas", null).transform;
        UIManager ui = Go("UIManager", canvas, typeof(UIManager)).GetComponent<UIManager>();
        Go("HttpManager", canvas, typeof(HttpManager));
        // Host's js command finds the browser by this exact name, BrowserGUI.
        Go("BrowserGUI", canvas, ub, typeof(Browser));
        Transform view = Go("View", canvas, ub).transform;
        Go("SoftList", Go("U3DView", view, ub).transform, typeof(SoftList));

        Go("normal", canvas, ub);
        Transform notices = Go("notices", canvas, ub).transform;
        Label("notices_text", notices, string.Empty, ub);
        Btn("notices_close", notices, ui.CloseNotices);
        GameObject bangzhu = Go("bangzhu", canvas, ub), shuangshi = Go("shuangshi", canvas, ub);
        // The open buttons sit under Canvas, so they stay reachable while their panels are
        // inactive. The lambdas capture the panel objects themselves, and each close button is a
        // child of its own panel.
        Btn("bangzhu_open", canvas, () => bangzhu.SetActive(true));
        Btn("shuangshi_open", canvas, () => shuangshi.SetActive(true));
        Btn("bangzhu_close", bangzhu.transform, ui.CloseTishi);
        Btn("shuangshi_close", shuangshi.transform, ui.CloseTishi);
        Transform download = Go("download", canvas, ub, typeof(H5DownLoad)).transform;
        // H5DownLoad is given the slider that is created as a child of the same download object.
        download.GetComponent<H5DownLoad>().ss = Go("slider", download, typeof(Slider)).GetComponent<Slider>();
        Btn("h5stop", download, ui.H5IsStop);
        GameObject gzts = Go("gzts", canvas, ub);
        Btn("gzts_close", gzts.transform, () => gzts.SetActive(false));
        Label("RegistName", canvas, string.Empty, ub);

        Transform upmenu = Go("upmenu", canvas, ub, typeof(UpMenu)).transform;
        UpMenu um = upmenu.GetComponent<UpMenu>();
        // last and next start with their Button component disabled, which Show reports as
        // "(disabled)".
        Btn("last", upmenu, um.LastViewChange, ub).enabled = false;
        Btn("next", upmenu, um.NextViewChange, ub).enabled = false;
        Btn("refresh", upmenu, um.RefreshSelf);
        Button head = Btn("head", canvas, null, ub, typeof(UpImage));
        UpImage up = head.GetComponent<UpImage>();
        // headimage is the button's own Image, and the click listener is attached only after the
        // UpImage component has been fetched.
        up.headimage = head.GetComponent<Image>();
        head.onClick.AddListener(up.addhead);
        Go("Menubar", canvas, typeof(Menubar));

        Transform video = Go("VideoController", canvas, typeof(VideoController), typeof(UniversalMediaPlayer)).transform;
        VideoController vc = video.GetComponent<VideoController>();
        vc.ump = video.GetComponent<UniversalMediaPlayer>();
        vc.ump.Path = "video/guide.mp4";
        vc.videoimg = Go("videoimg", video, typeof(Image)).GetComponent<Image>();
        vc.playbtn = Btn("playbtn", vc.videoimg.transform, vc.PlayVideoBtn);
        vc.pausebtn = Btn("pausebtn", vc.videoimg.transform, vc.PauseVideoBtn);
        vc.videoslider = Go("videoslider", vc.videoimg.transform, typeof(Slider)).GetComponent<Slider>();
        // The slider event passes a float, so it is wrapped to call the parameterless
        // VideoSliderOnChange. The player's event takes no arguments and binds the method
        // directly, so slider changes and position changes both end in the same method.
        vc.videoslider.onValueChanged.AddListener(v => vc.VideoSliderOnChange());
        vc.ump.onPositionChanged.AddListener(vc.VideoSliderOnChange);
        Btn("exitvideo", vc.videoimg.transform, vc.ExitVideo);
        // UIManager reaches the video panel through this field.
        ui.videopanel = vc;

        Go("SoftController", canvas, typeof(SoftController));
    }

    static GameObject Dialog()
    {
        Notices n = Go("debug", null, typeof(Image), typeof(Notices)).GetComponent<Notices>();
        n.content = Label("content", n.transform, string.Empty);
        // shi and fou get no listeners here, while queren closes through the static
        // ComPort.CloseNoticesqueren and starts hidden.
        n.shi = Btn("shi", n.transform, null);
        n.fou = Btn("fou", n.transform, null);
        n.queren = Btn("queren", n.transform, ComPort.CloseNoticesqueren);
        n.queren.gameObject.SetActive(false);
        return n.gameObject;
    }

    static GameObject MenuButton()
    {
        GameObject b = Go("btn", null, typeof(Image), typeof(Button));
        // The button's caption is a child object named "Text".
        Label("Text", b.transform, string.Empty);
        return b;
    }

    static GameObject SoftTypeRow()
    {
        SoftType t = Go("type", null, typeof(SoftType)).GetComponent<SoftType>();
        t.softnametext = Label("typename", t.transform, string.Empty);
        return t.gameObject;
    }

    static GameObject SoftIcon()
    {
        Softicon s = Go("softicon", null, typeof(Image), typeof(Button), typeof(Softicon)).GetComponent<Softicon>();
        // The selection highlight is created inactive.
        s.selected = Go("selected", s.transform, typeof(Image)).GetComponent<Image>();
        s.selected.gameObject.SetActive(false);
        s.power = Label("power", s.transform, string.Empty);
        s.download = Go("download", s.transform, typeof(SoftDownLoad));
        SoftDownLoad d = s.download.GetComponent<SoftDownLoad>();
        // The pause sprite is loaded every time a tile is built, and Resources.Load gives null
        // when no sprite exists at that path.
        d.stop = Go("stop", s.download.transform, typeof(Image)).GetComponent<Image>();
        d.stop.sprite = Resources.Load<Sprite>("Soft/btn_pause");
        d.progress_notices = Label("progress_notices", s.download.transform, string.Empty);
        d.progress = Label("progress", s.download.transform, string.Empty);
        d.downslider = Go("downslider", s.download.transform, typeof(Slider)).GetComponent<Slider>();
        // The tile and its download part share the same power label.
        d.power = s.power;
        // The download part starts hidden, and delbtn below gets no listener here.
        s.download.SetActive(false);
        s.delbtn = Btn("delbtn", s.transform, null).gameObject;
        return s.gameObject;
    }
}
