/*
 * Settings lines in name=value form are read once from settings.txt on first use, and the server
 * address, mail settings and key properties are served from that cache. HTTPS posts a UTF-8 body
 * and returns the reply text, or "-1" on any failure. Str makes zero-padded six-digit codes from
 * one shared Random, and LoadXML returns the root's child nodes of an XML file under
 * StreamingAssets.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;
using UnityEngine;

/// <summary>
/// 服务器地址、密钥与邮件服务器及其密码来自 StreamingAssets/settings.txt（每行 名称=值）
/// </summary>
public static class AppTools
{
    static Dictionary<string, string> settings;
    static readonly System.Random random = new System.Random();

    public static string HttpAddress { get { return Setting("HttpAddress"); } }
    public static string MailHost { get { return Setting("MailHost"); } }
    /// <summary>
    /// The value is parsed with int.Parse, so a non-numeric MailPort throws here.
    /// </summary>
    public static int MailPort { get { return int.Parse(Setting("MailPort")); } }
    public static string MailPassword { get { return Setting("MailPassword"); } }

    static string Setting(string name)
    {
        // The file is read only when the cache is empty, so later edits to settings.txt go unseen
        // until the program restarts.
        if (settings == null)
        {
            Dictionary<string, string> read = new Dictionary<string, string>();
            foreach (string line in File.ReadAllLines(Path.Combine(Application.streamingAssetsPath, "settings.txt")))
            {
                int i = line.IndexOf('=');
                // Lines with no '=' or with '=' at index 0 are skipped, and so are lines starting
                // with '#' in the very first column. A later line with the same name replaces an
                // earlier one, and "MailPort = 25" becomes key "MailPort", value "25".
                if (i > 0 && !line.StartsWith("#"))
                {
                    read[line.Substring(0, i).Trim()] = line.Substring(i + 1).Trim();
                }
            }
            settings = read;
        }
        // A name that is missing from the file throws KeyNotFoundException.
        return settings[name];
    }

    public static string getKey()
    {
        return Setting("FKEY");
    }

    /// <summary>
    /// 以表单提交参数，返回服务器的应答；请求失败时返回"-1"
    /// </summary>
    public static string HTTPS(string uri, string param, string contentType)
    {
        try
        {
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(uri);
            req.Method = "POST";
            // The timeout is 15 seconds, in milliseconds.
            req.Timeout = 15000;
            // A null or empty contentType falls back to a urlencoded UTF-8 form.
            req.ContentType = string.IsNullOrEmpty(contentType) ? "application/x-www-form-urlencoded; charset=utf-8" : contentType;
            byte[] body = Encoding.UTF8.GetBytes(param);
            using (Stream s = req.GetRequestStream())
            {
                s.Write(body, 0, body.Length);
            }
            using (WebResponse rsp = req.GetResponse())
            using (StreamReader sr = new StreamReader(rsp.GetResponseStream(), Encoding.UTF8))
            {
                return sr.ReadToEnd();
            }
        }
        catch (Exception e)
        {
            Debug.Log("HTTPS " + uri + ": " + e.Message);
            // Any exception gives "-1", including a timeout, an error status (which GetResponse
            // raises as a WebException) or a refused connection.
            return "-1";
        }
    }

    /// <summary>
    /// 生成6位数字短信验证码
    /// </summary>
    public static string Str()
    {
        // System.Random is not thread-safe, so calls are serialized on the instance.
        lock (random)
        {
            // Next(0, 1000000) gives 0 to 999999, and "D6" pads with zeros, so 42 becomes
            // "000042".
            return random.Next(0, 1000000).ToString("D6");
        }
    }

    /// <summary>
    /// 读取 StreamingAssets 下的XML文件，返回根节点下的省份节点
    /// </summary>
    public static XmlNodeList LoadXML(string path)
    {
        XmlDocument doc = new XmlDocument();
        // Backslashes are turned into forward slashes before the path is joined to the
        // StreamingAssets folder.
        doc.Load(Path.Combine(Application.streamingAssetsPath, path.Replace('\\', '/')));
        return doc.DocumentElement.ChildNodes;
    }
}
