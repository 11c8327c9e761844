/*
 * Keeps browser-style back and forward history for the H5 page view. CurentView is the shown URL,
 * LastView holds pages to go back to and NextView holds pages to go forward to. SetViewHistory
 * opens a new page, pushing the current one onto LastView and clearing NextView. LastViewChange
 * and NextViewChange move the current URL between the two stacks and reload it through
 * UIManager.H5LoadBegin, enabling or disabling the last and next buttons as the stacks fill and
 * empty.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using ZenFulcrum.EmbeddedBrowser;
using XLua;

[XLua.Hotfix(XLua.HotfixFlag.Stateless)]
public class UpMenu : MonoBase {
    //记录跳转路径
    public Stack<string> LastView = new Stack<string>();
    public Stack<string> NextView = new Stack<string>();

    string CurentView;
    string btnname;
    Button lastbtn,nextbtn;
    // Use this for initialization
    void Start () {
        lastbtn = UIManager.GetInstance.Members["last"].GetComponent<Button>();
        nextbtn = UIManager.GetInstance.Members["next"].GetComponent<Button>();
        // History starts at the 主页 entry's url; Start must run before any navigation, since the
        // buttons are looked up here too.
        CurentView = H5Manager.GetInstance.H5DataDic["主页"].url;
    }
	
    /// <summary>
    /// 跳转路径记录
    /// </summary>
    /// <param name="url"></param>
	public void SetViewHistory(string url,string btn_name)
    {
        LastView.Push(CurentView);
        lastbtn.enabled = true;
        // Opening a new page drops the forward history, as a web browser does.
        NextView.Clear();
        nextbtn.enabled = false;
        CurentView = url;
        btnname = btn_name;
        UIManager.GetInstance.H5LoadBegin(url, btn_name);
    }

    /// <summary>
    /// 返回到上次浏览的页面
    /// </summary>
    public void LastViewChange()
    {
        // With LastView empty, lastview stays empty: the current URL still goes onto NextView,
        // CurentView becomes empty and nothing loads, and from then on back, forward and refresh
        // do nothing until SetViewHistory runs.
        if (CurentView != string.Empty)
        {
            string lastview = string.Empty;
            if (LastView.Count > 0)
            {
                lastview = LastView.Pop();
            }
            if (LastView.Count <= 0)
            {
                lastbtn.enabled = false;
            }
            NextView.Push(CurentView);
            if (!nextbtn.enabled)
                nextbtn.enabled = true;
            CurentView = lastview;
            if (lastview != string.Empty)
            {
                // Going back to the class album page adds its account query, as opening it does;
                // forward and refresh load the stored url as it is.
                H5Data album;
                // Without a 班级相册 entry, TryGetValue fails and the URL loads unchanged.
                if(H5Manager.GetInstance.H5DataDic.TryGetValue("班级相册", out album) && lastview == album.url)
                {
                    // E.g. with account abc the request becomes the album url followed by
                    // ?account=abc, while CurentView keeps the plain url.
                    lastview = lastview + "?account=" + UIManager.GetInstance.dontdate.account;
                }
                UIManager.GetInstance.H5LoadBegin(lastview, string.Empty);
            }
        }
    }

    /// <summary>
    /// 前往到下一个浏览的页面
    /// </summary>
    public void NextViewChange()
    {
        if (CurentView != string.Empty)
        {
            string nextview = string.Empty;
            if (NextView.Count > 0)
            {
                nextview = NextView.Pop();
            }
            if (NextView.Count <= 0)
            {
                nextbtn.enabled = false;
            }
            LastView.Push(CurentView);
            if (!lastbtn.enabled)
                lastbtn.enabled = true;
            CurentView = nextview;
            if (nextview != string.Empty)
                UIManager.GetInstance.H5LoadBegin(nextview, string.Empty);
        }
    }


    /// <summary>
    /// 刷新当前浏览的页面
    /// </summary>
    public void RefreshSelf()
    {
        if (CurentView != string.Empty)
        {
            UIManager.GetInstance.H5LoadBegin(CurentView, string.Empty);
        }
    }
}
