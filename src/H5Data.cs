/*
 * There are two shapes of a menu entry: H5Data has an id and lower-case fields, while H5DataJson
 * uses upper-case MENU_ field names.
 */
using System;

[Serializable]
public struct H5Data
{
    public int id;
    public string btn_name;
    public string btn_image;
    public string btn_over_image;
    public string url;
    public string type;
}

/// <summary>
/// queryMenuForProject.do 返回的菜单，字段名与JSON一致
/// </summary>
[Serializable]
public class H5DataJson
{
    public string MENU_NAME;
    public string MENU_IMAGE;
    public string MENU_OVER_IMAGE;
    public string MENU_URL;
    public string MENU_TYPE;
}
