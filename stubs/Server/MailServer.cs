// Stand-in for the mail server: SMTP with STARTTLS, keeping each message it receives under
// data/mail/N/ (message.eml, plus subject, body and attachments as files).
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using MimeKit;

public class MailServer
{
    readonly TcpListener listener;
    readonly X509Certificate2 certificate;
    readonly string folder;
    int count;

    public MailServer(string dataFolder, int port, string pfx)
    {
        folder = Path.Combine(dataFolder, "mail");
        Directory.CreateDirectory(folder);
        count = Directory.GetDirectories(folder).Length;
        certificate = new X509Certificate2(pfx, string.Empty);
        listener = new TcpListener(IPAddress.Loopback, port);
    }

    public void Start()
    {
        listener.Start();
        Thread t = new Thread(() =>
        {
            while (true)
            {
                TcpClient c;
                try { c = listener.AcceptTcpClient(); }
                catch (Exception) { break; }
                ThreadPool.QueueUserWorkItem(_ => Session(c));
            }
        });
        t.IsBackground = true;
        t.Start();
    }

    public void Stop() { listener.Stop(); }

    void Session(TcpClient client)
    {
        using (client)
        {
            Stream stream = client.GetStream();
            StreamReader reader = new StreamReader(stream, Encoding.ASCII);
            Action<string> say = s => { byte[] b = Encoding.ASCII.GetBytes(s + "\r\n"); stream.Write(b, 0, b.Length); stream.Flush(); };
            bool tls = false;
            say("220 localhost ESMTP stand-in");
            string line;
            try
            {
                while ((line = reader.ReadLine()) != null)
                {
                    string verb = line.Split(' ')[0].ToUpperInvariant();
                    if (verb == "EHLO") say(tls ? "250 localhost" : "250-localhost\r\n250 STARTTLS");
                    else if (verb == "HELO" || verb == "MAIL" || verb == "RCPT" || verb == "RSET" || verb == "NOOP") say("250 OK");
                    else if (verb == "STARTTLS")
                    {
                        say("220 Ready to start TLS");
                        SslStream ssl = new SslStream(stream, false);
                        ssl.AuthenticateAsServer(certificate, false, SslProtocols.Tls | SslProtocols.Tls11 | SslProtocols.Tls12, false);
                        stream = ssl;
                        reader = new StreamReader(stream, Encoding.ASCII);
                        tls = true;
                    }
                    else if (verb == "DATA")
                    {
                        say("354 End data with <CR><LF>.<CR><LF>");
                        StringBuilder message = new StringBuilder();
                        while ((line = reader.ReadLine()) != null && line != ".")
                            message.Append(line.StartsWith("..") ? line.Substring(1) : line).Append("\r\n");
                        Keep(Encoding.ASCII.GetBytes(message.ToString()));
                        say("250 OK queued");
                    }
                    else if (verb == "QUIT") { say("221 Bye"); break; }
                    else say("502 Command not implemented");
                }
            }
            catch (Exception e) { Console.Error.WriteLine("SMTP: " + e.Message); }
        }
    }

    void Keep(byte[] raw)
    {
        string dir = Path.Combine(folder, Interlocked.Increment(ref count).ToString());
        Directory.CreateDirectory(dir);
        File.WriteAllBytes(Path.Combine(dir, "message.eml"), raw);
        MimeMessage m = MimeMessage.Load(new MemoryStream(raw));
        File.WriteAllText(Path.Combine(dir, "subject.txt"), m.Subject ?? string.Empty, Encoding.UTF8);
        File.WriteAllText(Path.Combine(dir, "body.txt"), m.TextBody ?? string.Empty, Encoding.UTF8);
        foreach (MimePart a in m.Attachments.OfType<MimePart>())
            using (FileStream fs = File.Create(Path.Combine(dir, Path.GetFileName(a.FileName))))
                a.Content.DecodeTo(fs);
        Console.WriteLine("邮件 " + dir + ": " + m.Subject + " (" + string.Join(", ", m.Attachments.OfType<MimePart>().Select(a => a.FileName)) + ")");
    }
}
