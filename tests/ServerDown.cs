using System;
using System.Collections.Generic;
using System.Reflection;

/// <summary>Points the launcher's settings at a port where nothing listens (or at the given address), until disposed.</summary>
public sealed class ServerDown : IDisposable
{
    readonly Dictionary<string, string> settings;
    readonly string address;

    public ServerDown(string to = "http://127.0.0.1:9/")
    {
        AppTools.getKey();
        settings = (Dictionary<string, string>)typeof(AppTools).GetField("settings", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
        address = settings["HttpAddress"];
        settings["HttpAddress"] = to;
    }

    public void Dispose() { settings["HttpAddress"] = address; }
}
