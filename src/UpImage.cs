/*
 * Loads an avatar image from a picked file, a given local path or a URL and shows it in headimage.
 * Each entry point sets isdownload before starting GetTexture, which reads it once the download
 * finishes: 0 for the file dialog, 1 for a local path, 2 for a URL. Mode 1 only displays the
 * image, mode 2 also saves a PNG copy under Head, and mode 0 saves the copy and then compresses
 * and uploads it. CompressPicture hands the result to ReturnAct, which starts UpImg to post the
 * bytes to the server.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.IO;
using XLua;
using System.Windows.Forms;
using LitJson;
using Application = UnityEngine.Application;

[XLua.Hotfix(XLua.HotfixFlag.Stateless)]
public class UpImage : MonoBase
{
    //头像存储路径
    string DataPath;

    //判断是本地图片 还是网络下载的图片
    ushort isdownload;

    //图片
    Texture2D img;

    public Image headimage;
    public Sprite sprite;

    //图片压缩后大小上限(KB)
    int limitI = 50;

	// Use this for initialization
	void Start () {
        // DataPath is set in Start, so the Head save path in GetTexture depends on Start having
        // run.
        DataPath= Application.persistentDataPath;
	}

    /// <summary>
    /// 直接添加本地图片
    /// </summary>
    /// <param name="filepath"></param>
    public void AddLocalImage(string filepath)
    {
        isdownload = 1;
        StartCoroutine(GetTexture("file://" + filepath));
    }

    /// <summary>
    /// 直接添加网络图片图片
    /// </summary>
    /// <param name="url"></param>
    public void AddNetImage(string url)
    {
        isdownload = 2;
        StartCoroutine(GetTexture(url));
    }

    /// <summary>
    /// 调用浏览本地照片的接口
    /// </summary>
	public void addhead()
    {
        // ShowDialog blocks until the Windows Forms dialog closes; any result other than OK loads
        // nothing.
        OpenFileDialog dialog = new OpenFileDialog();
        dialog.Title = "请选择头像图片";
        dialog.Multiselect = false;//是否可以多选
        dialog.Filter = "图片文件(*.jpg,*.png,*.bmp)|*.jpg;*.png;*.bmp";
        DialogResult result=dialog.ShowDialog();
        if(result == DialogResult.OK)
        {
            isdownload = 0;
            StartCoroutine(GetTexture("file://" + dialog.FileName));
        }
            
    }

    IEnumerator GetTexture(string url)
    {
        // Yielding the WWW resumes the coroutine after the request ends; on error nothing is
        // displayed, saved or uploaded.
        WWW www = new WWW(url);
        yield return www;
        if (www.isDone && www.error == null)
        {
            img = www.texture;
            // The sprite covers the whole texture with its pivot at the centre.
            sprite = Sprite.Create(img, new Rect(0, 0, img.width, img.height), new Vector2(0.5f, 0.5f));
            //复制到头像路径下
            this.headimage.sprite = sprite;
            // Backslashes are normalised first so Windows paths split on '/' as well, and a query
            // string is not part of the file name.
            url=url.Replace(@"\","/").Split('?')[0];
            string[] parts = url.Split('/');
            string path = DataPath + "/Head/" + parts[parts.Length - 1];
            byte[] bytes=img.EncodeToPNG();
            // Local files (1) are not rewritten; the Head folder is created when missing.
            Directory.CreateDirectory(DataPath + "/Head/");
            if(isdownload==0||isdownload==2)
            File.WriteAllBytes(path, bytes);
            // Compression works on the Head copy, overwriting it, not on the file the user picked.
            if (isdownload == 0)
            {
                //压缩图片到指定大小
                CompressPicture(path, ReturnAct);
            }
        }
    }

    /// <summary>
    /// 压缩图片
    /// </summary>
    /// <param name="imagePath">图片原始路径,图片压缩后会覆盖原始图片</param>
    /// <param name="action">压缩完成后的回调</param>
    public void CompressPicture(string imagePath,Action<string,byte[]> action)
    {
        // A missing file triggers no callback, so no upload starts.
        if (File.Exists(imagePath))
        {
            FileInfo fileInfo = new FileInfo(imagePath);
            // Integer division: a 51199-byte file gives 49 and is uploaded as it is, without
            // compression.
            if ((fileInfo.Length / 1024 )>= limitI)
            {
                StartCoroutine(Compress(imagePath, action));
            }
            else
            {
                action(imagePath, File.ReadAllBytes(imagePath));
            }
        }
    }

    IEnumerator Compress(string imagePath, Action<string, byte[]> action)
    {
        // Quality starts at 20 and drops by 5 while the result is at least limitI KB, stopping at
        // 5; e.g. 20, 15, 10, 5 gives at most four encodes, and the last result is written even if
        // still over the limit.
        int quality = 20;
        WWW www = new WWW("file:///" + imagePath);
        yield return www;
        if(www.error!=null)
        {
            // Passing (null, null) signals the read failure; ReturnAct then skips the upload.
            action(null, null);
        }
        else
        {
            Texture2D texture = www.texture;
            byte[] bytes = texture.EncodeToJPG(quality);
            while ((bytes.Length / 1024 )>= limitI && quality > 5)
            {
                quality -= 5;
                bytes = texture.EncodeToJPG(quality);
            }
            // The JPEG bytes overwrite the file at imagePath, so the saved file name may keep a
            // .png or other extension.
            File.WriteAllBytes(imagePath, bytes);
            action(imagePath, bytes);
        }

    }

    public void ReturnAct(string path,byte[] bytes)
    {
        // A null path means compression failed, so no upload is started.
        if(path!=null)
        {
            StartCoroutine(UpImg(bytes));
        }
    }

    IEnumerator UpImg(byte[] bytes)
    {
        WWWForm form = new WWWForm();
        // The multipart form carries the account from the DontDestory member's DontDestoryData,
        // the key from AppTools.getKey and the image bytes in the field named file.
        string url = AppTools.HttpAddress + "project/pc/pcUploadFileforURL.do";
        DontDestoryData dd=UIManager.GetInstance.Members["DontDestory"].GetComponent<DontDestoryData>();
        string account=dd.account;
        form.AddField("ACCOUNT", account);
        form.AddField("FKEY", AppTools.getKey());
        form.AddBinaryData("file", bytes);
        WWW www = new WWW(url, form);
        yield return www;
        if(www.error != null)
        {
            // Transport errors and the replies 03, 04 and 05 all show the same retry notice.
            UIManager.GetInstance.Notices("网络错误，请重试！");
        }
        else
        {
            // The server replies with a status code; replies other than 01 to 05 show no notice.
            if(www.text == "01")
            {
                UIManager.GetInstance.Notices("上传成功！");
            }
            else if(www.text == "02")
            {
                UIManager.GetInstance.Notices("图片格式不对，无法上传！");
            }
            else if(www.text == "03")
            {
                UIManager.GetInstance.Notices("网络错误，请重试！");
            }
            else if(www.text == "04")
            {
                UIManager.GetInstance.Notices("网络错误，请重试！");
            }
            else if(www.text == "05")
            {
                UIManager.GetInstance.Notices("网络错误，请重试！");
            }
        }
    }
}
