// Starts the back-end and mail stand-ins: Server.exe [DATA_FOLDER] [HTTP_PORT] [SMTP_PORT].
// The mail server needs ~/.launcher-mail/mail.pfx, which stubs/Server/cert.sh makes and trusts.
using System;
using System.IO;
using System.Threading;

static class Program
{
    static void Main(string[] args)
    {
        string data = args.Length > 0 ? args[0] : "data";
        int http = args.Length > 1 ? int.Parse(args[1]) : 8088;
        int smtp = args.Length > 2 ? int.Parse(args[2]) : 2525;
        BackEnd backEnd = new BackEnd(data, http);
        backEnd.Start();
        Console.WriteLine("back-end: http://127.0.0.1:" + http + "/  data: " + backEnd.DataFolder);
        string pfx = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".launcher-mail", "mail.pfx");
        if (File.Exists(pfx))
        {
            new MailServer(data, smtp, pfx).Start();
            Console.WriteLine("mail: localhost:" + smtp);
        }
        else Console.WriteLine("mail: no " + pfx + " (run stubs/Server/cert.sh)");
        Thread.Sleep(Timeout.Infinite);
    }
}
