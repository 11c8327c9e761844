// Stand-in for the school's back-end server: every endpoint the launcher calls, answering from the
// state kept in files under its data folder (accounts, codes sent, opened courses, pictures) and
// from the request. Files under data/files are served with GET and HEAD, with Range (206).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using LitJson;

public class BackEnd
{
    readonly string data;
    readonly HttpListener listener = new HttpListener();
    readonly object gate = new object();
    public int RateKBps = 0;

    public BackEnd(string dataFolder, int port)
    {
        data = Path.GetFullPath(dataFolder);
        Seed();
        JsonData config = Load("config.json");
        RateKBps = (int)config["rateKBps"];
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
    }

    public string DataFolder { get { return data; } }

    public void Start()
    {
        listener.Start();
        Thread t = new Thread(() =>
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); }
                catch (Exception) { break; }
                ThreadPool.QueueUserWorkItem(_ => Handle(ctx));
            }
        });
        t.IsBackground = true;
        t.Start();
    }

    public void Stop() { listener.Stop(); }

    /// <summary>A new data folder gets the seed data, the course packages and the bundle.</summary>
    void Seed()
    {
        string seed = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "seed");
        if (!File.Exists(Path.Combine(data, "config.json")))
        {
            foreach (string f in Directory.GetFiles(seed, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(data, f.Substring(seed.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(f, target, true);
            }
        }
        string course = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Course.exe");
        int padKB = (int)Load("config.json")["coursePadKB"];
        foreach (JsonData c in Load("catalog.json"))
        {
            string zip = FilePath((string)c["FILE_PATH"]);
            if (File.Exists(zip)) continue;
            Directory.CreateDirectory(Path.GetDirectoryName(zip));
            using (ZipArchive z = ZipFile.Open(zip, ZipArchiveMode.Create))
            {
                string dir = (string)c["INSTALL_PATH"] + "/";
                z.CreateEntryFromFile(course, dir + (string)c["EXENAME"]);
                byte[] pad = new byte[padKB * 1024];
                new Random(((string)c["TYPE_FLAG"]).GetHashCode()).NextBytes(pad);
                using (Stream s = z.CreateEntry(dir + "assets.bin", CompressionLevel.NoCompression).Open()) s.Write(pad, 0, pad.Length);
            }
        }
    }

    JsonData Load(string name)
    {
        lock (gate) return JsonMapper.ToObject(File.ReadAllText(Path.Combine(data, name), Encoding.UTF8));
    }

    void Save(string name, JsonData value)
    {
        JsonWriter writer = new JsonWriter { PrettyPrint = true };
        value.ToJson(writer);
        lock (gate) File.WriteAllText(Path.Combine(data, name), writer.ToString(), new UTF8Encoding(false));
    }

    string FilePath(string relative) { return Path.Combine(data, "files", relative.TrimStart('/')); }

    void Handle(HttpListenerContext ctx)
    {
        string path = "/" + string.Join("/", ctx.Request.Url.AbsolutePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries));
        try
        {
            if (path.EndsWith(".do")) Answer(ctx, path.Substring(path.LastIndexOf('/') + 1), ctx.Request.Url.GetLeftPart(UriPartial.Authority) + "/");
            else ServeFile(ctx, Uri.UnescapeDataString(path));
        }
        catch (Exception e)
        {
            Console.Error.WriteLine(path + ": " + e.Message);
            try { ctx.Response.StatusCode = 500; ctx.Response.Close(); } catch (Exception) { }
        }
    }

    void ServeFile(HttpListenerContext ctx, string path)
    {
        HttpListenerResponse rsp = ctx.Response;
        string file = FilePath(path);
        if (!File.Exists(file))
        {
            rsp.StatusCode = 404;
            rsp.Close();
            return;
        }
        long length = new FileInfo(file).Length, from = 0;
        string range = ctx.Request.Headers["Range"];
        if (range != null && range.StartsWith("bytes="))
        {
            from = long.Parse(range.Substring(6).Split('-')[0]);
            if (from >= length)
            {
                rsp.StatusCode = 416;
                rsp.AddHeader("Content-Range", "bytes */" + length);
                rsp.Close();
                return;
            }
            rsp.StatusCode = 206;
            rsp.AddHeader("Content-Range", "bytes " + from + "-" + (length - 1) + "/" + length);
        }
        Console.WriteLine(ctx.Request.HttpMethod + " " + path + (from > 0 ? " from byte " + from : ""));
        rsp.AddHeader("Accept-Ranges", "bytes");
        rsp.ContentType = path.EndsWith(".html") ? "text/html; charset=utf-8" : "application/octet-stream";
        rsp.ContentLength64 = length - from;
        if (ctx.Request.HttpMethod != "HEAD")
        {
            using (FileStream fs = File.OpenRead(file))
            {
                fs.Seek(from, SeekOrigin.Begin);
                byte[] buf = new byte[16 * 1024];
                int n;
                while ((n = fs.Read(buf, 0, buf.Length)) > 0)
                {
                    rsp.OutputStream.Write(buf, 0, n);
                    if (RateKBps > 0) Thread.Sleep(n * 1000 / (RateKBps * 1024));
                }
            }
        }
        rsp.Close();
    }

    void Reply(HttpListenerContext ctx, string body)
    {
        byte[] b = Encoding.UTF8.GetBytes(body);
        ctx.Response.ContentType = "text/plain; charset=utf-8";
        ctx.Response.ContentLength64 = b.Length;
        ctx.Response.OutputStream.Write(b, 0, b.Length);
        ctx.Response.Close();
    }

    static JsonData Result(string code)
    {
        JsonData r = new JsonData();
        r["result"] = code;
        return r;
    }

    /// <summary>Form fields of a POST: urlencoded (the launcher joins them with && too) or multipart.</summary>
    static Dictionary<string, string> Form(HttpListenerRequest req, out byte[] file)
    {
        Dictionary<string, string> form = new Dictionary<string, string>();
        file = null;
        byte[] body;
        using (MemoryStream ms = new MemoryStream())
        {
            req.InputStream.CopyTo(ms);
            body = ms.ToArray();
        }
        string type = req.ContentType ?? string.Empty;
        if (type.StartsWith("multipart/form-data"))
        {
            byte[] boundary = Encoding.ASCII.GetBytes("--" + type.Substring(type.IndexOf("boundary=") + 9).Trim('"'));
            List<int> marks = new List<int>();
            for (int i = 0; i <= body.Length - boundary.Length; i++)
            {
                int k = 0;
                while (k < boundary.Length && body[i + k] == boundary[k]) k++;
                if (k == boundary.Length) { marks.Add(i); i += k - 1; }
            }
            for (int m = 0; m + 1 < marks.Count; m++)
            {
                int start = marks[m] + boundary.Length + 2, end = marks[m + 1] - 2;
                string part = Encoding.UTF8.GetString(body, start, end - start);
                int split = part.IndexOf("\r\n\r\n");
                string head = part.Substring(0, split);
                int nameAt = head.IndexOf("name=\"") + 6;
                string name = head.Substring(nameAt, head.IndexOf('"', nameAt) - nameAt);
                int headBytes = Encoding.UTF8.GetByteCount(head) + 4;
                if (head.Contains("filename="))
                {
                    file = new byte[end - start - headBytes];
                    Array.Copy(body, start + headBytes, file, 0, file.Length);
                }
                else form[name] = part.Substring(split + 4);
            }
        }
        else
        {
            foreach (string pair in Encoding.UTF8.GetString(body).Split('&').Concat(req.Url.Query.TrimStart('?').Split('&')))
            {
                int i = pair.IndexOf('=');
                if (i > 0) form[pair.Substring(0, i)] = HttpUtility.UrlDecode(pair.Substring(i + 1), Encoding.UTF8);
            }
        }
        return form;
    }

    void Answer(HttpListenerContext ctx, string endpoint, string address)
    {
        byte[] file;
        Dictionary<string, string> form = Form(ctx.Request, out file);
        Func<string, string> field = k => form.ContainsKey(k) ? form[k] : string.Empty;
        Console.WriteLine("POST " + endpoint + " " + string.Join(" ", form.Where(f => f.Key != "FKEY").Select(f => f.Key + "=" + f.Value)));
        bool keyOk = field("FKEY") == (string)Load("config.json")["FKEY"];
        if (endpoint == "pcUploadFileforURL.do")
        {
            Reply(ctx, keyOk ? Upload(field("ACCOUNT"), file) : "04");
            return;
        }
        Reply(ctx, keyOk ? Json(endpoint, field, address).ToJson() : Result("04").ToJson());
    }

    JsonData Json(string endpoint, Func<string, string> field, string address)
    {
        lock (gate)
        {
            JsonData accounts = Load("accounts.json");
            string account = field("ACCOUNT");
            bool known = account != string.Empty && accounts.ContainsKey(account);
            JsonData r;
            switch (endpoint)
            {
                case "loginMember.do":
                    if (!known) return Result("03");
                    JsonData a = accounts[account];
                    if ((string)a["HARDNUM"] == string.Empty)
                    {
                        a["HARDNUM"] = field("HARDNUM");
                        Save("accounts.json", accounts);
                    }
                    if ((string)a["HARDNUM"] != field("HARDNUM")) return Result("02");
                    r = Result("01");
                    r["NAME"] = a["NAME"];
                    return r;
                case "hasAccount.do":
                    r = Result(known ? "02" : "01");
                    r["url"] = address + "resloadFile/softVersion/";
                    return r;
                case "sendCode.do":
                    string phone = field("PHONE");
                    if (phone.Length != 11 || !phone.All(char.IsDigit) || field("CODE") == string.Empty) return Result("02");
                    JsonData codes = Load("codes.json");
                    codes[phone] = field("CODE");
                    Save("codes.json", codes);
                    Console.WriteLine("短信 " + phone + ": " + field("CODE"));
                    return Result("01");
                case "registerMember.do":
                    if (known) return Result("02");
                    if (new[] { "ACCOUNT", "NAME", "PROVINCE", "CITY", "HARDNUM", "LINKADDRESS" }.Any(k => field(k) == string.Empty)) return Result("03");
                    JsonData n = new JsonData();
                    foreach (string k in new[] { "NAME", "PROVINCE", "CITY", "DISTRICT", "HARDNUM", "LINKADDRESS" }) n[k] = field(k);
                    n["OPEN"] = new JsonData();
                    n["OPEN"].SetJsonType(JsonType.Array);
                    n["PC_PIC"] = string.Empty;
                    accounts[account] = n;
                    Save("accounts.json", accounts);
                    return Result("01");
                case "querySoftInfo.do":
                    r = Result("01");
                    r["softList"] = Load("catalog.json");
                    foreach (JsonData c in r["softList"]) c["FILE_PATH"] = address + (string)c["FILE_PATH"];
                    return r;
                case "queryMenuForProject.do":
                    if (field("PROJECT_FLAG") == string.Empty) return Result("02");
                    r = Result("01");
                    r["menuList"] = Load("menu.json");
                    foreach (JsonData m in r["menuList"])
                        if ((string)m["MENU_TYPE"] == "html5") m["MENU_URL"] = address + (string)m["MENU_URL"];
                    return r;
                case "returnOpenClassToPC.do":
                    if (!known) return Result("04");
                    r = Result("01");
                    r["pdList"] = new JsonData();
                    r["pdList"].SetJsonType(JsonType.Array);
                    List<string> open = accounts[account]["OPEN"].Cast<JsonData>().Select(o => (string)o).ToList();
                    foreach (JsonData c in Load("catalog.json"))
                    {
                        JsonData p = new JsonData();
                        p["TYPE_FLAG"] = c["TYPE_FLAG"];
                        p["OPEN_STATUS"] = open.Contains((string)c["TYPE_FLAG"]) ? "1" : "0";
                        r["pdList"].Add(p);
                    }
                    if ((string)accounts[account]["PC_PIC"] != string.Empty) r["PC_PIC"] = address + (string)accounts[account]["PC_PIC"];
                    return r;
                default:
                    return Result("02");
            }
        }
    }

    string Upload(string account, byte[] file)
    {
        lock (gate)
        {
            JsonData accounts = Load("accounts.json");
            if (account == string.Empty || !accounts.ContainsKey(account)) return "04";
            string ext = file == null || file.Length < 4 ? null
                : file[0] == 0xFF && file[1] == 0xD8 ? ".jpg"
                : file[0] == 0x89 && file[1] == 'P' && file[2] == 'N' && file[3] == 'G' ? ".png"
                : file[0] == 'B' && file[1] == 'M' ? ".bmp" : null;
            if (ext == null) return "02";
            string relative = "resloadFile/pic/" + account + "_" + DateTime.Now.Ticks + ext;
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath(relative)));
            File.WriteAllBytes(FilePath(relative), file);
            accounts[account]["PC_PIC"] = relative;
            Save("accounts.json", accounts);
            Console.WriteLine("头像 " + account + ": " + relative + " (" + file.Length + " bytes)");
            return "01";
        }
    }
}
