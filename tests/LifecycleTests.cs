using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class LifecycleTests
{
    [Fact]
    public void TestLuaLogsFromStart()
    {
        List<string> log = new List<string>();
        Application.LogCallback cb = (text, stack, type) => log.Add(text);
        Application.logMessageReceived += cb;
        new GameObject("TestLua").AddComponent<TestLua>();
        Assert.DoesNotContain("C=8", log);
        EngineHost.Step();
        Application.logMessageReceived -= cb;
        Assert.Contains("C=8", log);
    }
}
