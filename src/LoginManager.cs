/*
 * Runs the login screen: it shows a hardware address, fills in the last account from a local file,
 * posts the account and address to a login endpoint, and on success loads scene 1 while showing a
 * percentage. UI objects are looked up by string key in Members, so every key that Start and the
 * other handlers use must be registered before they run. A login goes LoginCheck, then the
 * SendPost coroutine, then Checking, then LoadPass, and these steps share state through returntxt
 * and _progress. The single instance is published in Awake so that other scripts can reach it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;
using ES2;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using XLua;

[Hotfix(HotfixFlag.Stateless)]
public class LoginManager : MonoBase
{
	/// <summary>
	/// Set in Awake, so GetInstance returns null until this component has woken.
	/// </summary>
	private static LoginManager _instance;

	public string mac;

	/// <summary>
	/// Name-to-object table filled through RegistMember. Lookups use the indexer, so a missing key
	/// throws KeyNotFoundException.
	/// </summary>
	public Dictionary<string, GameObject> Members;

	public Dictionary<string, ProvinsData> provindic;

	/// <summary>
	/// Raw response of the last POST, or "wrong" when the request failed. Checking reads it.
	/// </summary>
	public string returntxt;

	/// <summary>
	/// Displayed load progress from 0 to 1. It is only ever raised, so a second LoadPass on the
	/// same instance starts at 1 and activates the scene at once.
	/// </summary>
	public float _progress;

	private Text notices;

	public Text acount;

	public Text usename;

	private bool ischecking;

	/// <summary>
	/// First field of the first line of account.txt, restored in Start to prefill the account box.
	/// </summary>
	private string lastaccount;

	private string lastjigou;

	public void OpenQQ()
	{
		Process.Start("tencent://message/?uin=10001");
	}

	public void OpenMac()
	{
		Members["Mac"].gameObject.SetActive(true);
	}

	public void CloseMac()
	{
		Members["Mac"].gameObject.SetActive(false);
	}

	public static LoginManager GetInstance => _instance;

	public LoginManager()
	{
		Members = new Dictionary<string, GameObject>();
		provindic = new Dictionary<string, ProvinsData>();
		lastaccount = string.Empty;
		lastjigou = string.Empty;
	}

	private void Awake()
	{
		_instance = this;
	}

	private void Start()
	{
		Members["regist_return"].SetActive(false);
		Members["posttime"].SetActive(false);
		Members["notices"].SetActive(false);
		Members["status_loading"].SetActive(false);
		Members["tishi"].SetActive(false);
		// Keeps the DontDestory object alive across the scene load in LoadPass, so the account and
		// name stored on it in Checking outlive this scene.
		UnityEngine.Object.DontDestroyOnLoad(Members["DontDestory"]);
		notices = Members["notices"].GetComponent<Text>();
		acount = Members["logintext"].GetComponent<Text>();
		usename = Members["usename"].GetComponent<Text>();
		// The same string is sent as HARDNUM in LoginCheck, so the server checks the account
		// against this machine's first non-loopback adapter.
		mac = GetMacAddress();
		Members["Mac"].GetComponent<MacScript>().mac.text = mac;
		Members["Mac"].gameObject.SetActive(false);
		if (File.Exists(Application.persistentDataPath + "/account.txt"))
		{
			List<string> list = LoadFile(Application.persistentDataPath + "/", "account.txt");
			if (list.Count > 0)
			{
				// The file holds one line, "account|name", as written by Checking. For example,
				// "A100|Branch" gives lastaccount "A100" and lastjigou "Branch".
				string[] info = list[0].Split('|');
				lastaccount = info[0];
				lastjigou = info[1];
				acount.transform.parent.GetComponent<InputField>().text = lastaccount;
			}
		}
	}

	public void LoginCheck()
	{
		// An empty account shows a notice and sends nothing.
		if (string.IsNullOrEmpty(acount.text))
		{
			notices.gameObject.SetActive(true);
			notices.text = "请输入账号！";
			return;
		}
		// Cleared first so that Checking cannot act on an earlier response.
		returntxt = string.Empty;
		WWWForm form = new WWWForm();
		string url = AppTools.HttpAddress + "project/pc/loginMember.do";
		form.AddField("ACCOUNT", acount.text);
		form.AddField("HARDNUM", mac);
		form.AddField("FKEY", AppTools.getKey());
		// The request runs as a coroutine; the UI switches to the loading state now, and Checking
		// runs only when the response arrives.
		HttpResoultPost(url, form, "login");
		Members["status_login"].SetActive(false);
		Members["status_loading"].SetActive(true);
		ischecking = true;
		usename.text = "正在登录...";
	}

	private void Checking()
	{
		Members["status_loading"].SetActive(false);
		// An empty or "wrong" response counts as a network error, and the login controls are shown
		// again.
		if (returntxt == "wrong" || returntxt == string.Empty)
		{
			notices.gameObject.SetActive(true);
			notices.text = "网络错误，请检查网络连接。";
			Members["status_login"].SetActive(true);
			Members["status_loading"].SetActive(false);
			return;
		}
		PcJson pcJson = JsonUtility.FromJson<PcJson>(returntxt);
		string result = pcJson.result;
		string name = pcJson.NAME;
		// "01" is success. "02" is an account and hardware mismatch, "03" is an unknown account,
		// and any other code gets a retry message.
		if (result == "01")
		{
			usename.text = name;
			Members["useacount"].GetComponent<Text>().text = acount.text;
			DontDestoryData dd = Members["DontDestory"].GetComponent<DontDestoryData>();
			dd.jigouname = name;
			dd.account = acount.text;
			string info = dd.account + "|" + dd.jigouname;
			// CreateFile replaces the file, so only the most recent successful login is
			// remembered.
			CreateFile(Application.persistentDataPath + "/", "account.txt", info);
			StartCoroutine(LoadPass(1));
		}
		else if (result == "02")
		{
			notices.gameObject.SetActive(true);
			notices.text = "账号和硬盘号不符，请联系在线客服。";
			Members["status_login"].SetActive(true);
			Members["status_loading"].SetActive(false);
		}
		else if (result == "03")
		{
			notices.gameObject.SetActive(true);
			notices.text = "账号不存在，请注册账号！";
			Members["status_login"].SetActive(true);
			Members["status_loading"].SetActive(false);
		}
		else if (result == "04")
		{
			notices.gameObject.SetActive(true);
			notices.text = "网络错误，请重试！。";
			Members["status_login"].SetActive(true);
			Members["status_loading"].SetActive(false);
		}
		else
		{
			notices.gameObject.SetActive(true);
			notices.text = "网络错误，请重试！。";
			Members["status_login"].SetActive(true);
			Members["status_loading"].SetActive(false);
		}
	}

	public void HttpResoultPost(string url, WWWForm form, string bz)
	{
		StartCoroutine(SendPost(url, form, bz));
	}

	/// <summary>
	/// Waits for the WWW request, stores either its text or "wrong" in returntxt, and calls
	/// Checking only when bz is "login". Other tags just leave returntxt set.
	/// </summary>
	private IEnumerator SendPost(string _url, WWWForm _wForm, string bz)
	{
		WWW _www = new WWW(_url, _wForm);
		yield return _www;
		if (_www.error != null)
		{
			returntxt = "wrong";
		}
		else
		{
			returntxt = _www.text;
		}
		_www.Dispose();
		if (bz == "login")
		{
			Checking();
		}
	}

	public IEnumerator LoadPass(int layer)
	{
		AsyncOperation async = SceneManager.LoadSceneAsync(layer);
		// Unity holds async.progress at 0.9 while activation is off, so the loop below has to
		// finish before the scene can switch.
		async.allowSceneActivation = false;
		while (_progress < 1f)
		{
			// Moves at most 0.02 per frame toward the real progress, which gives about 45 frames
			// to reach 0.9. MoveTowards returns the target exactly once it is within 0.02, so the
			// equality test below is met.
			_progress = Mathf.MoveTowards(_progress, async.progress, 0.02f);
			if (_progress == 0.9f)
			{
				// Jumps from 0.9 to 1 so the loop ends and activation is allowed. The label then
				// shows 100; for example, 0.46 is shown as 46.
				_progress = 1f;
			}
			Members["status_loading"].SetActive(true);
			Members["loadtitle"].GetComponent<Text>().text = "登录成功，正在加载:" + (int)(_progress * 100f) + "%";
			yield return null;
		}
		async.allowSceneActivation = true;
	}

	public void StartLoadPass(int layer)
	{
		StartCoroutine(LoadPass(layer));
	}

	public void RegistPanle()
	{
		Members["login"].SetActive(false);
		Members["RegistPanle"].SetActive(true);
		Members["regist_return"].SetActive(true);
	}

	public void CloseRegistPanle()
	{
		Members["RegistPanle"].SetActive(false);
		Members["login"].SetActive(true);
		Members["regist_return"].SetActive(false);
	}

	public void RegistMember(string name, GameObject g)
	{
		// Dictionary.Add throws if the same name is registered twice.
		Members.Add(name, g);
	}

	public void UnRegistMember(string name)
	{
		if (Members.ContainsKey(name))
		{
			Members.Remove(name);
		}
	}

	/// <summary>
	/// Returns the first non-loopback interface's physical address as dash-separated upper-case
	/// hex; for example, bytes 0x00,0x1A,0x2B give "00-1A-2B". It returns an empty string when only
	/// loopback interfaces exist.
	/// </summary>
	public string GetMacAddress()
	{
		string address = string.Empty;
		foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
		{
			if (networkInterface.NetworkInterfaceType == NetworkInterfaceType.Loopback)
			{
				continue;
			}
			byte[] addressBytes = networkInterface.GetPhysicalAddress().GetAddressBytes();
			StringBuilder stringBuilder = new StringBuilder();
			for (int j = 0; j < addressBytes.Length; j++)
			{
				stringBuilder.Append(addressBytes[j].ToString("X2"));
				if (j != addressBytes.Length - 1)
				{
					stringBuilder.Append("-");
				}
			}
			address = stringBuilder.ToString();
			break;
		}
		return address;
	}

	public void CreateFile(string path, string name, string info)
	{
		// Deleting first means the file always ends up holding just this one line.
		if (File.Exists(path + "//" + name))
		{
			File.Delete(path + "//" + name);
		}
		FileInfo fileInfo = new FileInfo(path + "//" + name);
		StreamWriter streamWriter;
		if (!fileInfo.Exists)
		{
			streamWriter = fileInfo.CreateText();
		}
		else
		{
			streamWriter = fileInfo.AppendText();
		}
		streamWriter.WriteLine(info);
		streamWriter.Close();
		streamWriter.Dispose();
	}

	/// <summary>
	/// Returns every line of the file, or null when opening it throws, for example when the file is
	/// missing.
	/// </summary>
	public List<string> LoadFile(string path, string name)
	{
		StreamReader streamReader = null;
		try
		{
			streamReader = File.OpenText(path + "//" + name);
		}
		catch (Exception)
		{
			return null;
		}
		List<string> list = new List<string>();
		string item;
		while ((item = streamReader.ReadLine()) != null)
		{
			list.Add(item);
		}
		streamReader.Close();
		streamReader.Dispose();
		return list;
	}

	public void xiaojianpan()
	{
		try
		{
			// Starts the Windows on-screen keyboard; any failure to launch is ignored.
			Process.Start("C:\\windows\\system32\\osk.exe");
		}
		catch (Exception)
		{
		}
	}
}
