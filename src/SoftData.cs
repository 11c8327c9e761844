/*
 * There are two serializable course records: SoftData has an id and lower-case fields, and
 * softList uses upper-case names. Both hold a type, name, flag, file, save and install paths, two
 * image names and an executable name; softList also has PROJECT_TYPE.
 */
using System;

[Serializable]
public class SoftData
{
    public int id;
    public string softtype;
    public string softname;
    public string softflag;
    public string downpath;
    public string savepath;
    public string installpath;
    public string loadedimg;
    public string unloadimg;
    public string exename;
}

/// <summary>
/// querySoftInfo.do 返回的课程信息，字段名与JSON一致
/// </summary>
[Serializable]
public class softList
{
    public string TYPE_FLAG;
    public string PROJECT_TYPE;
    public string PROJECT_NAME;
    public string PROJECT_FLAG;
    public string FILE_PATH;
    public string SAVE_PATH;
    public string INSTALL_PATH;
    public string LOADEDIMG;
    public string UNLOADEDIMG;
    public string EXENAME;
}
