/*
 * Sends one email over SMTP with SSL through a lazily created shared instance, optionally
 * attaching a single file. The message is built first, then the client is configured from AppTools
 * host, port and password, and the send runs synchronously, so the caller blocks until the server
 * answers or an exception is thrown.
 */
using System.Net;
using System.Net.Mail;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using UnityEngine;

public class EmaiManager
{
    private static EmaiManager _instance;

    public static EmaiManager GetInstance
    {
        get
        {
            if (_instance == null)
                _instance = new EmaiManager();
            return _instance;
        }
    }

    public void SendEmail(string title, string content, string UnityPath = "")
    {
        //请求一个MailMessage对象
        using MailMessage myMail = new MailMessage();
        //发件人地址
        myMail.From = new MailAddress("sender@mail.example");
        myMail.To.Add("receiver@mail.example");
        //邮件标题
        myMail.Subject = title;
        //邮件内容  
        myMail.Body = content;
        //邮件附件
        if (UnityPath != string.Empty)
        {
            myMail.Attachments.Add(new Attachment(UnityPath));
        }

        // 实例化一个Smtp客户端
        using SmtpClient smtp = new SmtpClient(AppTools.MailHost);

        //邮件服务器和端口  
        smtp.Port = AppTools.MailPort;
        smtp.Credentials = new System.Net.NetworkCredential("sender@mail.example", AppTools.MailPassword);
        smtp.EnableSsl = true;

        // Assigning ServicePointManager's callback replaces certificate validation for every later
        // connection in the process, not just this send; a certificate passes only when no SSL
        // policy error was reported.
        ServicePointManager.ServerCertificateValidationCallback =
        delegate (object s, X509Certificate certificate,
        X509Chain chain, SslPolicyErrors sslPolicyErrors)
        { return sslPolicyErrors == SslPolicyErrors.None; };

        //发送邮件
        smtp.Send(myMail);
    }
}
