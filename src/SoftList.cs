/*
 * Builds the software catalogue UI each time UIManager raises SoftLoad. It first restores download
 * progress entries from a text file in the persistent data path into UIManager.OnDownLoad. It then
 * creates one category container per entry of SoftDataManager.SoftTypeList and, under each, one
 * icon per SoftData whose softtype matches. Each icon's sprite, status label and button sprite
 * state depend on three checks: whether softpath has the software name, whether SoftPower lists
 * its id, and whether OnDownLoad has an entry for it. Awake loads both prefabs, so LoadSoftware
 * relies on Awake having run first.
 */
using System.Collections.Generic;
using UnityEngine;
using XLua;
using UnityEngine.UI;
using LitJson;

[XLua.Hotfix(XLua.HotfixFlag.Stateless)]
public class SoftList : MonoBase
{
    /// <summary>
    /// Prefab for one category container; its SoftType component receives the category name.
    /// </summary>
    GameObject typeprefab;
    /// <summary>
    /// Prefab for one software icon, instantiated as a child of its category container.
    /// </summary>
    GameObject softicon;

    void Awake()
    {
        // Subscribing here makes every SoftLoad raise call LoadSoftware, and each call
        // instantiates new containers and icons under this transform.
        UIManager.GetInstance.SoftLoad += LoadSoftware;
        typeprefab = Resources.Load<GameObject>("Prefab/type");
        softicon = Resources.Load<GameObject>("Prefab/softicon");
    }

    /// <summary>
    /// 加载每个软件类别与软件图标
    /// </summary>
    public void LoadSoftware()
    {
        // Each line is read as name*progress, e.g. "abc*0.5" stores OnDownLoad["abc"] = 0.5; lines
        // without '*' are skipped, extra parts are ignored, and a repeated name keeps its last
        // value.
        List<string> list= SoftDataManager.GetInstance.LoadFile(Application.persistentDataPath, "OnDownload.txt");
        string[] strr;
        if(list!=null&&list.Count>0)
        {
            foreach (string str in list)
            {
                strr= str.Split('*');
                if (strr.Length > 1)
                {
                    UIManager.GetInstance.OnDownLoad[strr[0]] = float.Parse(strr[1]);
                }
            }
        }
        // Every SoftData is checked once per category but placed only under the category equal to
        // its softtype, so software whose type is not in SoftTypeList gets no icon.
        for (int i = 0; i < SoftDataManager.GetInstance.SoftTypeList.Count; i++)
        {
            GameObject go = GameObject.Instantiate<GameObject>(typeprefab, this.transform);
            SoftType st = go.GetComponent<SoftType>();
            st.typename = SoftDataManager.GetInstance.SoftTypeList[i];
            foreach (KeyValuePair<string, SoftData> kvp in UIManager.GetInstance.dontdate.SoftDataList)
            {
                SoftData sd = kvp.Value;
                if (sd.softtype == SoftDataManager.GetInstance.SoftTypeList[i])
                {
                    GameObject gm = GameObject.Instantiate<GameObject>(softicon, go.transform);
                    Softicon soft_clcik = gm.GetComponent<Softicon>();
                    soft_clcik.softname = kvp.Value.softname;
                    soft_clcik.sd = kvp.Value;
                    UnityEngine.UI.Image img = gm.GetComponent<Image>();
                    UnityEngine.UI.Button softbtn = gm.GetComponent<Button>();
                    //加载图片信息 有本地图片
                    if (SoftDataManager.GetInstance.softpath.ContainsKey(kvp.Value.softname))
                    {
                        //判断是否付费 如果没有付费就显示锁定的图片
                        if (SoftDataManager.GetInstance.SoftPower.Contains(kvp.Value.id+string.Empty))//免费
                        {
                            // SoftPower holds ids as strings, hence the id + string.Empty
                            // conversion above; an authorized local install shows no status text
                            // and uses the loadedimg sprite when imglist has it.
                            soft_clcik.power.text = string.Empty;
                            if (UIManager.GetInstance.dontdate.imglist.ContainsKey(kvp.Value.loadedimg))
                            {
                                img.sprite = UIManager.GetInstance.dontdate.imglist[kvp.Value.loadedimg];
                            }

                            //判断是否是高职通用
                            if (kvp.Value.softflag == "GZ_JG")
                            {
                                // Any authorized local software with softflag GZ_JG activates the
                                // registered member gzts; nothing in this method deactivates it
                                // again.
                                UIManager.GetInstance.Members["gzts"].SetActive(true);
                            }

                            //重新设置按钮的状态 由正在下载状态改为按钮点击状态
                            softbtn.transition = Selectable.Transition.ColorTint;
                        }
                        else
                        {
                            //无权限 显示锁定的上图标
                            Sprite spr = null;
                            // Unauthorized local software uses unloadimg as the normal,
                            // highlighted and pressed sprite, so hover and click look the same; if
                            // imglist lacks that key, spr stays null and the sprite state is set
                            // with null sprites.
                            soft_clcik.power.text = "未授权";
                            if (UIManager.GetInstance.dontdate.imglist.ContainsKey(kvp.Value.unloadimg))
                            {
                                img.sprite = UIManager.GetInstance.dontdate.imglist[kvp.Value.unloadimg];
                                spr = UIManager.GetInstance.dontdate.imglist[kvp.Value.unloadimg];
                            }
                            SpriteState ss = new SpriteState();
                            ss.highlightedSprite = spr;
                            ss.pressedSprite = spr;
                            softbtn.spriteState = ss;
                        }
                    }
                    else//没有本地图片
                    {
                        //判断是否正在下载
                        if (UIManager.GetInstance.OnDownLoad.ContainsKey(kvp.Value.softname))//正在下载
                        {
                            //设置按钮为正在下载的状态  设置按钮失效 然后显示下载中的状态

                            //加载按钮的未点击图片
                            if(UIManager.GetInstance.dontdate.imglist.ContainsKey(kvp.Value.loadedimg))
                            {
                                img.sprite = UIManager.GetInstance.dontdate.imglist[kvp.Value.loadedimg];
                            }

                            //设置按钮的状态
                            softbtn.transition = Selectable.Transition.ColorTint;
                            // Disabling the Button component while the name is in OnDownLoad stops
                            // it from handling clicks, although the listener is still attached
                            // below.
                            softbtn.enabled = false;

                            //设置左上角的状态
                            soft_clcik.power.text = "下载中";
                        }
                        else{//还没有下载
                            // Neither local nor downloading: the unpaid and paid cases both use
                            // unloadimg and differ only in the label, 未授权 versus 未下载.
                            Sprite spr = null;
                            //查询是否付费
                            if (!SoftDataManager.GetInstance.SoftPower.Contains(kvp.Value.id+string.Empty))//未付费
                            {
                                //加载有权限的图片
                                soft_clcik.power.text = "未授权";

                                if (UIManager.GetInstance.dontdate.imglist.ContainsKey(kvp.Value.unloadimg))
                                {
                                    spr = UIManager.GetInstance.dontdate.imglist[kvp.Value.unloadimg];
                                }
                            }
                            else//已付费
                            {
                                //加载提示按钮下载的图片
                                soft_clcik.power.text = "未下载";

                                if (UIManager.GetInstance.dontdate.imglist.ContainsKey(kvp.Value.unloadimg))
                                {
                                    spr = UIManager.GetInstance.dontdate.imglist[kvp.Value.unloadimg];
                                }
                            }

                            //设置图片
                            if (UIManager.GetInstance.dontdate.imglist.ContainsKey(kvp.Value.unloadimg))
                            {
                                // The normal sprite uses the same unloadimg key as spr, so the
                                // image and its highlight and press sprites always match in this
                                // branch.
                                img.sprite = UIManager.GetInstance.dontdate.imglist[kvp.Value.unloadimg];
                            }

                            //设置按钮的状态
                            SpriteState ss = new SpriteState();
                            ss.highlightedSprite = spr;
                            ss.pressedSprite = spr;
                            softbtn.spriteState = ss;

                        }
                    }
                    //设置按钮的监听
                    softbtn.onClick.AddListener(soft_clcik.OnclcikDownload);
                }
            }
        }
    }
}
