/*
 * Builds the menu bar from H5Manager's button data. Start clones a button prefab for each entry,
 * skins it from the shared image list and wires its click to BtnClcik. BtnClcik hides the current
 * views and opens either a registered Unity view or an H5 page through UpMenu.
 */
using UnityEngine;
using UnityEngine.UI;
using XLua;
[Hotfix]
public class Menubar : MonoBase {
    GameObject btn_prefab;

    // Use this for initialization
    void Start () {
        btn_prefab = Resources.Load<GameObject>("Prefab/btn");

        foreach (var btn in H5Manager.GetInstance.H5DataDic)
        {
            GameObject obj = Instantiate(btn_prefab,transform);
            obj.name = btn.Value.btn_name;
            Image img = obj.GetComponent<Image>();
            Button btnclick = obj.GetComponent<Button>();
            if (UIManager.GetInstance.dontdate.imglist.ContainsKey(btn.Value.btn_image))
            {
                img.sprite = UIManager.GetInstance.dontdate.imglist[btn.Value.btn_image];

            }
            // If no hover image is registered, the highlighted and pressed sprites stay null.
            Sprite selectedimg = null;
            if (UIManager.GetInstance.dontdate.imglist.ContainsKey(btn.Value.btn_over_image))
            {
                selectedimg = UIManager.GetInstance.dontdate.imglist[btn.Value.btn_over_image];
            }
            SpriteState st = new SpriteState();
            st.highlightedSprite = selectedimg;
            st.pressedSprite = selectedimg;
            btnclick.spriteState = st;
            // texts[0] is the first Text found in the clone's hierarchy, which receives the button
            // name.
            Text[] texts = obj.GetComponentsInChildren<Text>();

            texts[0].text = btn.Value.btn_name;
            // Each foreach iteration has its own btn variable, so each listener keeps its own
            // entry's url, type and name.
            btnclick.onClick.AddListener(delegate () {
                BtnClcik(btn.Value.url, btn.Value.type, btn.Value.btn_name);
            });
            // The button named 主页 is selected as soon as the bar is built.
            if (btn.Value.btn_name=="主页")
            {
                btnclick.Select();
            }

        }


    }
    public void BtnClcik(string url,string type,string btn_name) {
        UIManager.GetInstance.CanelSelect();
        UIManager.GetInstance.SetViewFalse();
        // For U3D the url is used as the key of a registered member, not as an address. Other
        // types leave every view hidden.
        if (type == "U3D")
        {
            UIManager.GetInstance.Members[url].SetActive(true);
        }
        else if (type == "html5")
        {
            UpMenu um = UIManager.GetInstance.Members["upmenu"].GetComponent<UpMenu>();
            um.SetViewHistory(url,btn_name);
        }
    }
}
