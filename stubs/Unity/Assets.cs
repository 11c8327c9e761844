// Stand-in for Unity's assets and loading: Sprite, Texture2D (System.Drawing), AssetBundle (a
// plain text file of sprite names), Resources, WWW/WWWForm, Caching, JsonUtility (LitJson) and
// scene loading.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using LitJson;

namespace UnityEngine
{
    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            // The rect and pivot are ignored here, unlike Unity, which crops and pivots the sprite
            // by them.
            return new Sprite { texture = texture };
        }

        internal static Sprite Blank(string name) { return new Sprite { name = name }; }
    }

    public class Texture2D : Object
    {
        readonly Bitmap bitmap;
        Texture2D(Bitmap bmp) { bitmap = bmp; }
        public int width { get { return bitmap.Width; } }
        public int height { get { return bitmap.Height; } }

        internal static Texture2D Decode(byte[] data)
        {
            try
            {
                using (MemoryStream ms = new MemoryStream(data))
                using (Bitmap src = new Bitmap(ms))
                    return new Texture2D(new Bitmap(src));
            }
            catch (Exception) { return null; }
        }

        public byte[] EncodeToPNG() { return Encode(ImageFormat.Png, null); }

        public byte[] EncodeToJPG(int quality = 75)
        {
            EncoderParameters p = new EncoderParameters(1);
            p.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)quality);
            return Encode(ImageFormat.Jpeg, p);
        }

        byte[] Encode(ImageFormat format, EncoderParameters p)
        {
            ImageCodecInfo codec = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == format.Guid);
            using (MemoryStream ms = new MemoryStream())
            {
                bitmap.Save(ms, codec, p);
                return ms.ToArray();
            }
        }
    }

    public class AssetBundle : Object
    {
        string[] names;

        internal static AssetBundle FromBytes(byte[] data)
        {
            // A bundle here is a UTF-8 list of sprite names, one per line, not Unity's binary
            // bundle format.
            string[] lines = Encoding.UTF8.GetString(data).Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0).ToArray();
            return new AssetBundle { names = lines };
        }

        public static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path))
            {
                Debug.LogError("Unable to open archive file: " + path);
                return null;
            }
            return FromBytes(File.ReadAllBytes(path));
        }

        public T[] LoadAllAssets<T>() where T : Object
        {
            // Any type but Sprite gives an empty array here, while Unity returns the bundle's
            // assets of that type.
            if (typeof(T) != typeof(Sprite)) return new T[0];
            return names.Select(n => Sprite.Blank(n) as T).ToArray();
        }

        /// <summary>
        /// The flag is ignored, while Unity destroys the already loaded assets when it is true.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects) { names = new string[0]; }
    }

    public static class Resources
    {
        internal static string root;
        internal static readonly Dictionary<string, Func<GameObject>> prefabs = new Dictionary<string, Func<GameObject>>();
        static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        public static T Load<T>(string path) where T : Object
        {
            string key = typeof(T).Name + ":" + path;
            Object o;
            if (!loaded.TryGetValue(key, out o))
            {
                if (typeof(T) == typeof(GameObject) && prefabs.ContainsKey(path))
                    o = Engine.Build(prefabs[path], true);
                else if (typeof(T) == typeof(Sprite) && File.Exists(Path.Combine(root, path + ".png")))
                {
                    Texture2D tex = Texture2D.Decode(File.ReadAllBytes(Path.Combine(root, path + ".png")));
                    o = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                    o.name = Path.GetFileName(path);
                }
                if (o == null) return null;
                loaded[key] = o;
            }
            return o as T;
        }

        internal static void Clear() { loaded.Clear(); }
    }

    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        internal readonly List<KeyValuePair<string, byte[]>> files = new List<KeyValuePair<string, byte[]>>();

        public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value)); }
        public void AddBinaryData(string fieldName, byte[] contents) { files.Add(new KeyValuePair<string, byte[]>(fieldName, contents)); }

        internal byte[] Body(out string contentType)
        {
            if (files.Count == 0)
            {
                contentType = "application/x-www-form-urlencoded";
                return Encoding.UTF8.GetBytes(string.Join("&", fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value ?? ""))));
            }
            string boundary = Guid.NewGuid().ToString("N");
            contentType = "multipart/form-data; boundary=" + boundary;
            MemoryStream ms = new MemoryStream();
            Action<string> put = s => { byte[] b = Encoding.UTF8.GetBytes(s); ms.Write(b, 0, b.Length); };
            foreach (KeyValuePair<string, string> f in fields)
                put("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + f.Key + "\"\r\n\r\n" + f.Value + "\r\n");
            foreach (KeyValuePair<string, byte[]> f in files)
            {
                put("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + f.Key + "\"; filename=\"" + f.Key + ".dat\"\r\nContent-Type: application/octet-stream\r\n\r\n");
                ms.Write(f.Value, 0, f.Value.Length);
                put("\r\n");
            }
            put("--" + boundary + "--\r\n");
            return ms.ToArray();
        }
    }

    public static class Caching
    {
        internal static string Folder { get { return Path.Combine(Application.persistentDataPath, "UnityCache"); } }

        public static bool ClearCache()
        {
            if (Directory.Exists(Folder)) Directory.Delete(Folder, true);
            return true;
        }

        internal static string Entry(string url, int version)
        {
            int hash = url.Aggregate(17, (h, ch) => h * 31 + ch);
            return Path.Combine(Folder, hash.ToString("x8") + "_" + version);
        }
    }

    public class WWW : IDisposable
    {
        volatile bool m_Done;
        byte[] m_Bytes;
        AssetBundle m_Bundle;
        public string url { get; private set; }
        public string error { get; private set; }
        public bool isDone { get { return m_Done; } }
        public byte[] bytes { get { return m_Bytes ?? new byte[0]; } }
        public string text { get { return Encoding.UTF8.GetString(bytes); } }
        /// <summary>
        /// Data that is not an image gives null here, where Unity gives a small question-mark
        /// texture.
        /// </summary>
        public Texture2D texture { get { return Texture2D.Decode(bytes); } }
        public AssetBundle assetBundle { get { return m_Bundle ?? (m_Bytes == null ? null : AssetBundle.FromBytes(m_Bytes)); } }

        public WWW(string url) : this(url, null, null) { }
        public WWW(string url, WWWForm form) : this(url, form, null) { }

        WWW(string url, WWWForm form, string cacheFile)
        {
            this.url = url;
            ThreadPool.QueueUserWorkItem(_ => Fetch(form, cacheFile));
        }

        public static WWW LoadFromCacheOrDownload(string url, int version)
        {
            return new WWW(url, null, Caching.Entry(url, version));
        }

        void Fetch(WWWForm form, string cacheFile)
        {
            try
            {
                if (cacheFile != null && File.Exists(cacheFile)) m_Bytes = File.ReadAllBytes(cacheFile);
                else if (url.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
                    m_Bytes = File.ReadAllBytes("/" + url.Substring(5).TrimStart('/'));
                else
                {
                    HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                    if (form != null)
                    {
                        string type;
                        byte[] body = form.Body(out type);
                        req.Method = "POST";
                        req.ContentType = type;
                        using (Stream s = req.GetRequestStream()) s.Write(body, 0, body.Length);
                    }
                    using (HttpWebResponse rsp = (HttpWebResponse)req.GetResponse())
                    using (MemoryStream ms = new MemoryStream())
                    {
                        rsp.GetResponseStream().CopyTo(ms);
                        m_Bytes = ms.ToArray();
                    }
                    if (cacheFile != null)
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(cacheFile));
                        File.WriteAllBytes(cacheFile, m_Bytes);
                    }
                }
                if (cacheFile != null) m_Bundle = AssetBundle.FromBytes(m_Bytes);
            }
            catch (WebException e)
            {
                HttpWebResponse rsp = e.Response as HttpWebResponse;
                error = rsp != null ? (int)rsp.StatusCode + " " + rsp.StatusDescription : e.Message;
            }
            catch (Exception e) { error = e.Message; }
            m_Done = true;
        }

        public void Dispose() { }
    }

    public static class JsonUtility
    {
        public static T FromJson<T>(string json) { return JsonMapper.ToObject<T>(new JsonReader(json) { SkipNonMembers = true }); }
        public static string ToJson(object obj) { return JsonMapper.ToJson(obj); }
    }

    public class AsyncOperation
    {
        internal int sceneIndex;
        public bool allowSceneActivation = true;
        public float progress { get; internal set; }
        public bool isDone { get; internal set; }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        internal static readonly Dictionary<int, Action> scenes = new Dictionary<int, Action>();
        static readonly List<AsyncOperation> pending = new List<AsyncOperation>();

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex)
        {
            AsyncOperation op = new AsyncOperation { sceneIndex = sceneBuildIndex };
            pending.Add(op);
            return op;
        }

        /// <summary>
        /// The old scene is removed and the new one built at once here, while Unity finishes the
        /// load in the next frame.
        /// </summary>
        public static void LoadScene(int sceneBuildIndex)
        {
            foreach (GameObject go in Engine.roots.ToArray()) if (!go.keep) Engine.DestroyTree(go);
            Engine.BuildScene(scenes[sceneBuildIndex]);
        }

        internal static void Activate()
        {
            foreach (AsyncOperation op in pending.ToArray())
            {
                op.progress = 0.9f;
                if (!op.allowSceneActivation) continue;
                pending.Remove(op);
                LoadScene(op.sceneIndex);
                op.progress = 1f;
                op.isDone = true;
            }
        }

        internal static void Clear() { pending.Clear(); }
    }
}
