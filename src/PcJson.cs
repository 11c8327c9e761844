/*
 * The serializable reply holds a result code, a name, a picture path, and a list of TYPE_FLAG and
 * OPEN_STATUS pairs.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// 登录、注册、验证码与课程权限接口的返回值，字段名与JSON一致
/// </summary>
[Serializable]
public class PcJson
{
    public string result;
    public string NAME;
    public string PC_PIC;
    public List<pdList> pdList;
}

[Serializable]
public class pdList
{
    public string TYPE_FLAG;
    public string OPEN_STATUS;
}
