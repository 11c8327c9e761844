/*
 * Holds a lazily created shared instance; Init points H5DataDic at the dictionary held by
 * UIManager's dontdate, so Init must run before H5DataDic is read.
 */
using System.Collections.Generic;
using UnityEngine;
using XLua;

[Hotfix]
public class H5Manager {

    private static H5Manager _instance;
    public static H5Manager GetInstance
    {
        get
        {
            if (_instance == null)
                _instance = new H5Manager();
            return _instance;
        }
    }
    public Dictionary<string, H5Data> H5DataDic;

    public void Init()
    {
        H5DataDic = UIManager.GetInstance.dontdate.H5DataDic;
    }

}
