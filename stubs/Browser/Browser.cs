// Stand-in for the ZenFulcrum embedded browser. No page is rendered: setting Url records the
// page, and on the next frame it counts as loaded (navigation and WhenLoaded callbacks run).
// The host makes "the page" call a registered function with CallFunctionFromPage.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ZenFulcrum.EmbeddedBrowser
{
    public class JSONNode
    {
        readonly object value;
        readonly List<JSONNode> items;
        public JSONNode(object value) { this.value = value; }
        public JSONNode(List<JSONNode> items) { this.items = items; }
        public JSONNode this[int index] { get { return items != null && index < items.Count ? items[index] : new JSONNode((object)null); } }
        public static explicit operator string(JSONNode n) { return n.value == null ? null : n.value.ToString(); }
    }

    public class Browser : MonoBehaviour
    {
        public delegate void JSCallback(JSONNode args);

        string m_Url = string.Empty;
        bool loading;
        readonly List<Action> whenLoaded = new List<Action>();
        readonly Dictionary<string, JSCallback> functions = new Dictionary<string, JSCallback>();
        public event Action onNavStateChange;
        public bool IsLoaded { get { return !loading && m_Url != string.Empty; } }

        public string Url
        {
            get { return m_Url; }
            set { m_Url = value; loading = true; }
        }

        public void WhenLoaded(Action callback)
        {
            if (IsLoaded) callback();
            else whenLoaded.Add(callback);
        }

        public void RegisterFunction(string name, JSCallback callback) { functions[name] = callback; }

        /// <summary>What the shown page does when its script calls a function the launcher registered.</summary>
        public bool CallFunctionFromPage(string name, params string[] args)
        {
            JSCallback cb;
            if (!functions.TryGetValue(name, out cb)) return false;
            cb(new JSONNode(Array.ConvertAll(args, a => new JSONNode(a)).ToList()));
            return true;
        }

        void Update()
        {
            if (!loading) return;
            loading = false;
            Action[] pending = whenLoaded.ToArray();
            whenLoaded.Clear();
            if (onNavStateChange != null) onNavStateChange();
            foreach (Action a in pending) a();
        }
    }
}
