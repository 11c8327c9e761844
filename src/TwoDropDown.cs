/*
 * Builds cascading province, city and district dropdowns for the login screen from an XML file.
 * Init parses the file into nested dictionaries stored in LoginManager.provindic. Start then
 * fetches the three Dropdown components, fills the province list and attaches listeners. Choosing
 * a province fills the city list and remembers the province name. Choosing a city then uses that
 * name to fill the district list. Each filled list begins with the same placeholder entry at index
 * 0.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Xml;
using XLua;

[Hotfix]
public class TwoDropDown : MonoBase
{
    string xmlpath = @"XML\citys.xml";
    private Dropdown sheng;
    private Dropdown shi;
    private Dropdown xian;
    private string Provinname = string.Empty;

    // Use this for initialization
    void Start()
    { 

        // Init must run before DropLoadsheng, because the province list is read from provindic.
        Init();
        sheng = LoginManager.GetInstance.Members["sheng"].GetComponent<Dropdown>();
        shi = LoginManager.GetInstance.Members["shi"].GetComponent<Dropdown>();
        xian = LoginManager.GetInstance.Members["xian"].GetComponent<Dropdown>();

        DropLoadsheng();
        sheng.onValueChanged.AddListener(OnShengDropChanged);
        shi.onValueChanged.AddListener(OnShiDropChanged);

    }

    /// <summary>
    /// 加载XML文件到集合中
    /// </summary>
    public void Init()
    {
        XmlNodeList xml = AppTools.LoadXML(xmlpath);

        // Expects three levels: province elements with Name and Id, city children and district
        // grandchildren. An Id that isn't an integer makes int.Parse throw, and duplicate names
        // keep the first entry at each level.
        foreach (XmlElement xe1 in xml)
        {
            ProvinsData pd;
            pd.pname = xe1.GetAttribute("Name");
            pd.pid = int.Parse(xe1.GetAttribute("Id"));
            Dictionary<string, CityData> citys = new Dictionary<string, CityData>();
            foreach (XmlElement xe2 in xe1.ChildNodes)
            {
                CityData cd;
                cd.cid = int.Parse(xe2.GetAttribute("Id"));
                cd.cname = xe2.GetAttribute("Name");
                Dictionary<string, CityAreaData> cityareas = new Dictionary<string, CityAreaData>();
                foreach (XmlElement xe3 in xe2.ChildNodes)
                {
                    CityAreaData cad;
                    cad.caid = int.Parse(xe3.GetAttribute("Id"));
                    cad.caname = xe3.GetAttribute("Name");
                    if (!(cityareas.ContainsKey(cad.caname)))
                        cityareas.Add(cad.caname, cad);
                }
                cd.cityareas = cityareas;
                if (!(citys.ContainsKey(cd.cname)))
                    citys.Add(cd.cname, cd);
            }
            pd.citys = citys;
            // provindic lives on LoginManager, so a repeated Init adds only provinces not yet
            // present.
            if (!LoginManager.GetInstance.provindic.ContainsKey(pd.pname))
                LoginManager.GetInstance.provindic.Add(pd.pname, pd);
        }
    }

    /// <summary>
    /// 下拉框列表加载省
    /// </summary>
    public void DropLoadsheng()
    {
        sheng.options.Clear();
        //下拉框添加第一条数据
        Dropdown.OptionData optFirst = new Dropdown.OptionData();
        optFirst.text = "请选择";
        sheng.options.Add(optFirst);
        sheng.captionText.text = "请选择";
        //下拉框添加其他数据
        foreach (KeyValuePair<string, ProvinsData> kv in LoginManager.GetInstance.provindic)
        {
            Dropdown.OptionData opt = new Dropdown.OptionData();
            opt.text = kv.Key;
            sheng.options.Add(opt);
        }
        // The listeners are attached after this call in Start, so this reset triggers no handler.
        sheng.value = 0;
    }

    public void OnShengDropChanged(int id)
    {
        shi.ClearOptions();
        shi.options.Clear();
        //根据省下拉选项变动添加市
        string name = sheng.options[id].text;
        Provinname = name;
        Dropdown.OptionData optFirst;

        optFirst = new Dropdown.OptionData();
        optFirst.text = "请选择";
        shi.options.Add(optFirst);

        ProvinsData pd;
        if (LoginManager.GetInstance.provindic.TryGetValue(name, out pd))
        {
            foreach (KeyValuePair<string, CityData> kv in pd.citys)
            {
                optFirst = new Dropdown.OptionData();
                optFirst.text = kv.Value.cname;
                shi.options.Add(optFirst);
            }
        }
        shi.value = 0;
        shi.captionText.text = "请选择";
    }
    public void OnShiDropChanged(int id)
    {
        xian.ClearOptions();
        xian.options.Clear();
        // Index 0 is the placeholder, so the district list is left with no options at all.
        if (id != 0)
        {
            string name = shi.options[id].text;
            Dropdown.OptionData optFirst;
            optFirst = new Dropdown.OptionData();
            optFirst.text = "请选择";
            xian.options.Add(optFirst);
            // Provinname comes from the last province change, so the city name is looked up under
            // that province.
            ProvinsData pd = LoginManager.GetInstance.provindic[Provinname];
            CityData cd = pd.citys[name];
            foreach (KeyValuePair<string, CityAreaData> kv in cd.cityareas)
            {
                optFirst = new Dropdown.OptionData();
                optFirst.text = kv.Value.caname;
                xian.options.Add(optFirst);
            }
        }
        xian.value = 0;
        // The caption is set directly so it shows the placeholder text even when no options were
        // added.
        xian.captionText.text = "请选择";
    }
}
