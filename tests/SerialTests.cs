/*
 * Checks the zither course's port detection and its socket bridge. /dev/ttyUSB0 is the zither, and
 * each light state it is sent is appended as a line to the file named by GUZHENG_LOG.
 * HallWithZitherCourse logs in with course 101 and waits until the 古筝课堂 icon's power text is
 * empty. Lights reads the lines of that log, and Launched is the file whose presence shows the
 * course started. Detection asks, port by port, whether the lights came on, and saves the
 * confirmed port to com.txt.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using UnityEngine;
using Xunit;

/// <summary>Run under stubs/guzheng/run: /dev/ttyUSB0 is the zither, its lights logged to GUZHENG_LOG.</summary>
[Collection("launcher")]
public class SerialTests
{
    const string AllOn = "ff ff ff ff ff ff ff ff ff ff ff ff ff ff ff ff ff ff ff ff ff ff ff ff ff ff ff ff ff ff ff f0";
    const string AllOff = "00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00";
    readonly StandIns standIns;
    public SerialTests(StandIns standIns) { this.standIns = standIns; }

    static string[] Lights()
    {
        // FileShare.ReadWrite lets the log be read while the device side still holds it open for
        // writing.
        using (FileStream fs = new FileStream(Environment.GetEnvironmentVariable("GUZHENG_LOG"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            return new StreamReader(fs).ReadToEnd().Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0).ToArray();
    }

    /// <summary>
    /// On Linux the G: path is not rooted, so Path.Combine places it under the data folder.
    /// </summary>
    static string Launched() { return Player.File("G:/睿卡软件库(勿删)/guzheng/launched.txt"); }

    void HallWithZitherCourse(string account)
    {
        standIns.Account(account, string.Empty, "101");
        Player.LogIn(account);
        Player.Do("click 课程中心");
        Player.Do("click 古筝课堂");
        Assert.True(Player.Until(() => Player.Find("古筝课堂").GetComponent<Softicon>() != null && Player.Find("古筝课堂").GetComponent<Softicon>().power.text == string.Empty));
        Player.Frames(2);
    }

    [Fact]
    public void DetectionLightsEachPortAndSavesTheOneThatLit()
    {
        HallWithZitherCourse("13855550001");
        // A listed port that can't be opened is passed over.
        File.WriteAllText("/dev/ttyUSB7", string.Empty);
        // Three rounds. In none, every port and then the course are refused. In past, the ports
        // are refused but the course is entered anyway. In yes, the first port that lights is
        // confirmed.
        foreach (string answer in new[] { "none", "past", "yes" })
        {
            Player.Do("click 古筝课堂");
            Assert.Equal("没有检测到正确的端口，是否调试古筝", Player.Text("content"));
            // Counts the all-on lines so far, so a new one can be told apart from those of earlier
            // ports and rounds.
            int on = Lights().Count(l => l == AllOn);
            Player.Do("click shi");
            foreach (string port in System.IO.Ports.SerialPort.GetPortNames().Where(p => p != "/dev/ttyUSB7"))
            {
                Assert.Equal("您的古筝灯有没有亮？", Player.Text("content"));
                // Waits up to 1.5 s for one more all-on line; a port that lights adds one.
                bool lit = Player.Until(() => Lights().Count(l => l == AllOn) > on, 1.5);
                on = Lights().Count(l => l == AllOn);
                Player.Do(lit && answer == "yes" ? "click shi" : "click fou");
                // After the answer, the lit port is switched off, so the last logged line goes
                // back to all-off.
                if (lit) Assert.True(Player.Until(() => Lights().Last() == AllOff));
                if (lit && answer == "yes") break;
            }
            if (answer == "yes")
            {
                // The confirmed port is the last line of com.txt, and the course then starts.
                Assert.Equal("/dev/ttyUSB0", File.ReadAllLines(Player.File("com.txt")).Last());
                Assert.True(Player.Until(() => File.Exists(Launched())));
                File.Delete("/dev/ttyUSB7");
                break;
            }
            Assert.Equal("古筝没有连接，是否进入课程？", Player.Text("content"));
            Player.Do(answer == "past" ? "click shi" : "click fou");
            // The course starts only when past accepts entering without the zither; the 2 s wait
            // shows that it does not start in none.
            Assert.Equal(answer == "past", Player.Until(() => File.Exists(Launched()), 2));
            File.Delete(Launched());
        }
    }

    [Fact]
    public void ASavedPortStillListedStartsTheCourseAndTheSocketReachesTheLights()
    {
        HallWithZitherCourse("13855550002");
        // A saved port that is not listed brings the detection prompt back.
        File.WriteAllText(Player.File("com.txt"), "/dev/ttyUSB9\n");
        Player.Start(Player.Data);
        Player.LogIn("13855550002", Player.Data);
        Player.Do("click 课程中心");
        Player.Do("click 古筝课堂");
        Assert.Equal("没有检测到正确的端口，是否调试古筝", Player.Text("content"));
        Player.Do("click fou");

        File.WriteAllText(Player.File("com.txt"), "/dev/ttyUSB0\n");
        Player.LogIn("13855550002", Player.Data);
        Player.Do("click 课程中心");
        Player.Do("click 古筝课堂");
        Assert.True(Player.Until(() => File.Exists(Launched())));
        Assert.True(UIManager.GetInstance.isopensocket);

        // Connects to the socket the launcher opened, which greets the client first.
        using (TcpClient client = new TcpClient("127.0.0.1", 6666))
        {
            NetworkStream s = client.GetStream();
            byte[] buffer = new byte[1024];
            Assert.StartsWith("连接服务端成功！", Encoding.UTF8.GetString(buffer, 0, s.Read(buffer, 0, buffer.Length)));
            // Sends 31 "0a" pairs and a closing "ff" as hex text, whose tail must reach the lights
            // log.
            byte[] frame = Encoding.UTF8.GetBytes(string.Concat(Enumerable.Repeat("0a", 31)) + "ff");
            s.Write(frame, 0, frame.Length);
            Assert.Equal("测试server 是否可以发送数据给client ", Encoding.UTF8.GetString(buffer, 0, s.Read(buffer, 0, buffer.Length)));
            Assert.True(Player.Until(() => Lights().Length > 0 && Lights().Last().EndsWith("0a 0a ff")));
            // Shutting down the send side makes the launcher close the connection, so the next
            // Read returns 0.
            client.Client.Shutdown(SocketShutdown.Send);
            Assert.Equal(0, s.Read(buffer, 0, buffer.Length));
        }
        // A lone final hex digit becomes a byte of its own: ff0a1 gives FF 0A 01.
        Assert.Equal(new byte[] { 0xFF, 0x0A, 0x01 }, Camera.main.GetComponent<ComPort>().GetByteArray("ff0a1"));
    }
}
