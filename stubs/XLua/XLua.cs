// Stand-in for XLua: the hotfix attributes, and a LuaEnv that hands on to MoonSharp, with
// `require` going through the loaders added with AddLoader.
using System;
using System.Collections.Generic;
using System.Text;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Loaders;

namespace XLua
{
    [Flags]
    public enum HotfixFlag { Stateless = 0, Stateful = 1 }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public class HotfixAttribute : Attribute
    {
        public HotfixFlag Flag { get; private set; }
        public HotfixAttribute(HotfixFlag e = HotfixFlag.Stateless) { Flag = e; }
    }

    public class LuaTable
    {
        internal Table table;
        internal LuaTable(Table t) { table = t; }
    }

    public class LuaEnv : IDisposable
    {
        public delegate byte[] CustomLoader(ref string filepath);

        readonly List<CustomLoader> loaders = new List<CustomLoader>();
        Script script;

        public LuaEnv()
        {
            script = new Script();
            script.Options.CheckThreadAccess = false;
            script.Options.DebugPrint = s => UnityEngine.Debug.Log("LUA: " + s);
            script.Options.ScriptLoader = new Loader(this);
        }

        public void AddLoader(CustomLoader loader) { loaders.Add(loader); }

        public object[] DoString(string chunk, string chunkName = "chunk", LuaTable env = null)
        {
            lock (this)
            {
                DynValue v = script.DoString(chunk, env == null ? null : env.table, chunkName);
                return v.Type == DataType.Tuple ? Array.ConvertAll(v.Tuple, d => d.ToObject()) : new[] { v.ToObject() };
            }
        }

        public void Dispose() { script = null; }

        byte[] Find(string name)
        {
            foreach (CustomLoader l in loaders)
            {
                // The name a loader writes back through ref is dropped here; XLua uses it as the
                // chunk name of the loaded module.
                string n = name;
                byte[] b = l(ref n);
                if (b != null) return b;
            }
            return null;
        }

        class Loader : ScriptLoaderBase
        {
            readonly LuaEnv env;
            public Loader(LuaEnv env) { this.env = env; }
            public override string ResolveModuleName(string modname, Table globalContext) { return modname; }
            public override bool ScriptFileExists(string name) { return env.Find(name) != null; }

            public override object LoadFile(string file, Table globalContext)
            {
                byte[] b = env.Find(file);
                if (b == null) throw new ScriptRuntimeException("module '" + file + "' not found");
                return Encoding.UTF8.GetString(b);
            }
        }
    }
}
