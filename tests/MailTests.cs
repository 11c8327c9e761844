/*
 * Sends a mail through EmaiManager with a subject, a two-line body and an attachment. It then
 * checks that the mail server's newest folder under the back-end data holds subject.txt, body.txt
 * and the attachment's content.
 */
using System.IO;
using System.Linq;
using Xunit;

[Collection("launcher")]
public class MailTests
{
    readonly StandIns standIns;
    public MailTests(StandIns standIns) { this.standIns = standIns; }

    [Fact]
    public void SendEmailReachesTheMailServerWithTitleBodyAndAttachment()
    {
        Player.Start();
        string attachment = Player.File("report.txt");
        File.WriteAllText(attachment, "日志内容");
        EmaiManager.GetInstance.SendEmail("错误报告", "第一行\n第二行", attachment);
        // Folders are ordered by creation time, so the last one is the message this test sent.
        string dir = Directory.GetDirectories(standIns.ServerFile("mail")).OrderBy(d => File.GetCreationTime(d)).Last();
        Assert.Equal("错误报告", File.ReadAllText(Path.Combine(dir, "subject.txt")));
        Assert.Contains("第二行", File.ReadAllText(Path.Combine(dir, "body.txt")));
        Assert.Equal("日志内容", File.ReadAllText(Path.Combine(dir, "report.txt")));
    }
}
