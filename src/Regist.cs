/*
 * Drives the registration form. Start looks up inputs, dropdowns and the hint text in
 * LoginManager.Members. PostCode makes a code with AppTools.Str, sends it for the phone number,
 * and starts a 60-second resend countdown that Update runs. OnRegistBtn checks the form against
 * that code and phone, asks the server whether the account exists, then registers it. On success
 * it stores the account and name on DontDestoryData and in account.txt, then starts login loading.
 * Every failure in OnRegistBtn goes through tishi.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using System.Text;

[XLua.Hotfix]
public class Regist : MonoBase
{
	InputField zhanghao, yanzhengma, jigou;
	Dropdown sheng, shi, xian;
	InputField dizhi;
	Text tishitext;
	/// <summary>
	/// Phone number the current code was sent to; set only on an "01" send reply and cleared once
	/// registration passes the phone match.
	/// </summary>
	string shoujihao = string.Empty;
	/// <summary>
	/// Seconds left before another code can be requested; Update counts it down.
	/// </summary>
	float posttime;
	/// <summary>
	/// Code made in PostCode and sent with the request; emptied when sending fails.
	/// </summary>
	string code = string.Empty;
	// Use this for initialization
	void Start()
	{
		zhanghao = LoginManager.GetInstance.Members["zhanghao"].GetComponent<InputField>();
		yanzhengma = LoginManager.GetInstance.Members["yanzhengma"].GetComponent<InputField>();
		jigou = LoginManager.GetInstance.Members["jigou"].GetComponent<InputField>();
		sheng = LoginManager.GetInstance.Members["sheng"].GetComponent<Dropdown>();
		shi = LoginManager.GetInstance.Members["shi"].GetComponent<Dropdown>();
		xian = LoginManager.GetInstance.Members["xian"].GetComponent<Dropdown>();
		dizhi = LoginManager.GetInstance.Members["dizhi"].GetComponent<InputField>();
		tishitext = LoginManager.GetInstance.Members["tishi"].GetComponent<Text>();
	}

	public void OnRegistBtn()
	{
		// Shows the loading indicator and disables the button first; tishi reverses both on any
		// failure.
		LoginManager.GetInstance.Members["registload"].SetActive(true);
		LoginManager.GetInstance.Members["registbtn"].GetComponent<Button>().enabled = false;
		tishitext.gameObject.SetActive(false);
		if (string.IsNullOrEmpty(zhanghao.text) && zhanghao.text.Length != 11)
		{
			tishi("账号必须填写！");
			return;
		}
		if (string.IsNullOrEmpty(yanzhengma.text))
		{
			tishi("验证码必须填写！");
			return;
		}
		if (string.IsNullOrEmpty(jigou.text))
		{
			tishi("机构名称必须填写！");
			return;
		}
		if (string.IsNullOrEmpty(dizhi.text))
		{
			tishi("街道地址必须填写！");
			return;
		}
		// Index 0 of a dropdown counts as no selection. Province and city are required, while the
		// district (xian) is optional.
		if (sheng.value == 0 || shi.value == 0)
		{
			tishi("省市信息必须填写！");
			return;
		}
		if (code == string.Empty)
		{
			tishi("没有发送验证码，请发送验证码！");
			return;
		}
		if (yanzhengma.text != code)
		{
			tishi("验证码输入错误，请检查验证码！");
			return;
		}
		// Clearing the stored phone makes a second attempt with the same code fail this check
		// until a new code is sent.
		if (zhanghao.text == shoujihao)
		{
			shoujihao = string.Empty;
		}
		else
		{
			tishi("注册手机号和验证码发送号码不符合！");
			return;
		}
		string uri = AppTools.HttpAddress + "project/pc/hasAccount.do";
		string key = AppTools.getKey();
		StringBuilder param = new StringBuilder();
		param.Append("FKEY=" + key);
		param.Append("&&ACCOUNT=" + zhanghao.text);
		string content = AppTools.HTTPS(uri, param.ToString(),string.Empty);
		if (content == "-1" || string.IsNullOrEmpty(content))
		{
			Debug.Log("网络连接错误！");
			tishi("网络连接错误！");
			return;
		}
		PcJson hasaccountjson = JsonUtility.FromJson<PcJson>(content);
		string result = hasaccountjson.result;
		if (result == "02")
		{
			tishi("手机号码已存在，如忘记密码，请联系客服！");
			return;
		}
		else if (result == "04")
		{
			Debug.Log("key值参数错误");
			tishi("网络连接错误！");
			return;
		}
		else if (result == "01")
		{
            // Dropdown labels map back to ids through provindic and the nested city and district
            // tables; a label missing from those tables throws.
            string provintext = sheng.options[sheng.value].text;
            ProvinsData pd = LoginManager.GetInstance.provindic[provintext];
            int pid = pd.pid;

            string citytext=  shi.options[shi.value].text;
            CityData cd= pd.citys[citytext];
            int cid = cd.cid;
            
            // caid stays 0 when no district is chosen, and DISTRICT is then left out of the
            // request.
            int caid = 0;
            if (xian.value != 0)
			{
                string areatext= xian.options[xian.value].text;
                CityAreaData cda = cd.cityareas[areatext];
                caid = cda.caid;
            }
			StringBuilder param2 = new StringBuilder();
			param2.Append("FKEY=" + key);
			param2.Append("&&ACCOUNT=" + zhanghao.text).Append("&&NAME=" + jigou.text).
				Append("&&PROVINCE=" + pid).Append("&&CITY=" + cid).
				Append("&&HARDNUM=" + LoginManager.GetInstance.mac);
			if (caid != 0)
			{
				param2.Append("&&DISTRICT=" + caid);
			}
			param2.Append("&&LINKADDRESS=" + dizhi.text);
			uri = AppTools.HttpAddress + "project/pc/registerMember.do";
			content = AppTools.HTTPS(uri, param2.ToString(),string.Empty);
			if (content == "-1" || string.IsNullOrEmpty(content))
			{
				tishi("网络连接错误！");
				return;
			}
			PcJson registerjson = JsonUtility.FromJson<PcJson>(content);
			result = registerjson.result;
			if (result == "01")
			{
                //登录
                LoginManager.GetInstance.Members["login"].SetActive(true);
                LoginManager.GetInstance.Members["status_login"].SetActive(false);
                LoginManager.GetInstance.Members["status_loading"].SetActive(true);
                LoginManager.GetInstance.acount.text= zhanghao.text;
                LoginManager.GetInstance.usename.text=jigou.text;
               DontDestoryData dt= LoginManager.GetInstance.Members["DontDestory"].GetComponent<DontDestoryData>();
                dt.jigouname = jigou.text;
                dt.account = zhanghao.text;
                // Saved as account|name in account.txt.
                string str = dt.account + "|" + dt.jigouname;
                LoginManager.GetInstance.CreateFile(Application.persistentDataPath + "/", "account.txt", str);
                LoginManager.GetInstance.StartLoadPass(1);
                this.transform.gameObject.SetActive(false);
				return;
			}
			else if (result == "02")
			{
				Debug.Log("注册失败！");
			}
			else if (result == "03")
			{
				Debug.Log("注册异常！");
			}
			else if (result == "04")
			{
				Debug.Log("key值不合法！");
			}
			// Reached for any register result other than "01", after the matching log line.
			tishi("网络连接错误，请重启软件！");
		}
		else
		{
			tishi("网络连接错误！");
			return;
		}
		LoginManager.GetInstance.Members["registload"].SetActive(false);
	}
	/// <summary>
	/// Shows a hint message and restores the form: re-enables the register button and hides the
	/// loading indicator.
	/// </summary>
	public void tishi(string str)
	{
		tishitext.text = str;
		tishitext.gameObject.SetActive(true);
        LoginManager.GetInstance.Members["registbtn"].GetComponent<Button>().enabled = true;
        LoginManager.GetInstance.Members["registload"].SetActive(false);
    }
    /// <summary>
    /// 获取验证码
    /// </summary>
    public void PostCode()
	{
		// Only the length is checked: exactly 11 characters are required.
		if (zhanghao.text.Length != 11)
		{
			tishi("手机号码不正确！");
			return;
		}
        LoginManager.GetInstance.Members["postcode"].SetActive(false);
        LoginManager.GetInstance.Members["posttime"].SetActive(true);
        // The countdown starts before sending, so the resend button stays hidden even on a "-1"
        // reply; only an exception resets it.
        posttime = 60;
		try
		{
			string phone = zhanghao.text;
			// A "-1" or empty reply returns with code still set but shoujihao unchanged, so
			// registration then fails the phone match.
			var rep = AppTools.Str();
			code = rep;
			string uri = AppTools.HttpAddress + "project/teacher/sendCode.do";
			string key = AppTools.getKey();
			StringBuilder param = new StringBuilder();
			param.Append("FKEY=" + key);
			param.Append("&&PHONE=" + phone).Append("&&CODE=" + rep);
			string httpconment = AppTools.HTTPS(uri, param.ToString(),string.Empty);
			if (httpconment == "-1" || string.IsNullOrEmpty(httpconment))
			{
				Debug.Log("手机号验证码请求服务器超时");
				return;
			}
			else
			{
				PcJson sendphonecodejson = JsonUtility.FromJson<PcJson>(httpconment);
				string result = sendphonecodejson.result;
				switch (result)
				{
					case "01":
						shoujihao = phone;
						Debug.Log(" 01 请求验证码返回值成功可以使用。。");
						break;
					case "02":
						Debug.Log("02 请求验证码返回值失败 发送失败。。");
						code = string.Empty;
						break;
					case "04":
						Debug.Log("04 请求验证码返回值失败  key不合法。。");
						code = string.Empty;
						break;
					case "05":
						Debug.Log("05 请求验证码返回值失败  异地登录。。");
						code = string.Empty;
						break;
					default:
						code = string.Empty;
						break;
				}

			}

		}
		catch (System.Exception ex)
		{
			Debug.Log("注册请求手机号验证码是否正确" + ex.Message);
			code = string.Empty;
			posttime = 0;
			LoginManager.GetInstance.Members["posttime"].SetActive(false);
			LoginManager.GetInstance.Members["postcode"].SetActive(true);
			tishi("验证码发送失败，请重试！");
		}
	}

	// Update is called once per frame
	void Update()
	{
		// The cast to int truncates, so 59.7 seconds shows as 59. At zero or below, the resend
		// button comes back.
		if (posttime > 0)
		{
			posttime = posttime - Time.deltaTime;
            LoginManager.GetInstance.Members["posttime"].GetComponent<Text>().text = "已发送，请" + (int)posttime + "秒后再发送";
			if (posttime <= 0)
			{
                LoginManager.GetInstance.Members["posttime"].SetActive(false);
                LoginManager.GetInstance.Members["postcode"].SetActive(true);
			}
		}
	}
}
