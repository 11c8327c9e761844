// Stand-in for a course program. It shows the arguments it was started with (the launcher passes
// PeldaZaOpen) and notes each start in launched.txt beside itself.
using System;
using System.IO;
using System.Reflection;

static class Course
{
    static void Main(string[] args)
    {
        string exe = Assembly.GetEntryAssembly().Location;
        string line = Path.GetFileName(exe) + " " + string.Join(" ", args);
        Console.WriteLine("课程已启动: " + line);
        File.AppendAllText(Path.Combine(Path.GetDirectoryName(exe), "launched.txt"), line + Environment.NewLine);
    }
}
