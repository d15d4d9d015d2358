// Local notification servers for the tests: an SMTP sink and an HTTP POST sink, both on 127.0.0.1.
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Brarovo.beldaVia.Tests
{
    /// <summary>
    /// A minimal SMTP server on a loopback port chosen by the OS. Each DATA section, preceded by
    /// its RCPT lines, is kept as one string in Mails.
    /// </summary>
    public class SmtpSink
    {
        public readonly List<string> Mails = new List<string>();
        /// <summary>
        /// Port 0 lets the OS choose the port; the Port property reads the chosen value after
        /// Start.
        /// </summary>
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);

        public SmtpSink()
        {
            listener.Start();
            // Background threads don't keep the test process alive; each accepted client gets its
            // own thread.
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

        private void Accept()
        {
            while (true)
            {
                var client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            using (var reader = new StreamReader(stream, Encoding.ASCII))
            using (var writer = new StreamWriter(stream, Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" })
            {
                var mail = new StringBuilder();
                writer.WriteLine("220 sink");
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    // Only RCPT lines and the message body are recorded, so WaitFor can match a
                    // recipient address; every other command just gets "250 ok".
                    if (line.StartsWith("RCPT")) mail.AppendLine(line);
                    if (line == "DATA")
                    {
                        // Lines up to the lone "." form the body. The mail is stored under a lock
                        // because clients are served on their own threads while WaitFor reads.
                        writer.WriteLine("354 go");
                        while ((line = reader.ReadLine()) != null && line != ".") mail.AppendLine(line);
                        lock (Mails) Mails.Add(mail.ToString());
                        mail.Clear();
                    }
                    // After DATA, line holds the "." terminator, so it also gets "250 ok"; null
                    // means the client closed the connection.
                    writer.WriteLine(line != null && line.StartsWith("QUIT") ? "221 bye" : "250 ok");
                    if (line == null || line.StartsWith("QUIT")) break;
                }
            }
        }

        public bool WaitFor(string text)
        {
            // Polls up to 100 times, 100 ms apart, so it gives up after about ten seconds.
            for (int i = 0; i < 100; i++, Thread.Sleep(100))
                lock (Mails) if (Mails.Exists(m => m.Contains(text))) return true;
            return false;
        }
    }

    /// <summary>
    /// Collects the URL-decoded bodies of requests sent to "/notify/" on the given port, under a
    /// lock, from one background thread.
    /// </summary>
    public class HttpSink
    {
        public readonly List<string> Posts = new List<string>();
        private readonly HttpListener listener = new HttpListener();

        public HttpSink(int port)
        {
            Url = "http://127.0.0.1:" + port + "/notify/";
            listener.Prefixes.Add(Url);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    var context = listener.GetContext();
                    using (var reader = new StreamReader(context.Request.InputStream))
                        lock (Posts) Posts.Add(WebUtility.UrlDecode(reader.ReadToEnd()));
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
        }

        public string Url { get; private set; }
    }
}
