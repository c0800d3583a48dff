/*
 * Serves one printer over HTTP on a loopback port, which CUPS clients in this process find through
 * CUPS_SERVER. Start builds the PPD text once and starts the listener, and each connection is
 * served on its own background thread. POST bodies are answered as IPP, either with a job id
 * (counted in Jobs) or with the printer's attributes. A GET for a .ppd path returns the PPD text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Tests.Shared
{
    /// <summary>
    /// A print server on 127.0.0.1 that the printing system finds through CUPS_SERVER, for the test
    /// projects that print (compiled into each). It offers one printer, named like the one 016
    /// prints to, with the paper sizes given (in 1/100 inch, as the printing system reports them),
    /// and takes every job.
    /// </summary>
    internal static class LoopbackPrinter
    {
        public const string Name = "Microsoft XPS Document Writer";
        static string ppd;
        /// <summary>
        /// This count is updated with Interlocked because requests are served on several threads.
        /// </summary>
        static int jobs;

        public static int Jobs { get { return jobs; } }

        public static void Start(params Tuple<string, int, int>[] papers)
        {
            // A second Start keeps the first server and PPD and ignores its own paper list.
            if (ppd != null) return;
            // papers must hold at least one entry, because papers[0] becomes the default page
            // size, area and dimension.
            StringBuilder p = new StringBuilder("*PPD-Adobe: \"4.3\"\n*FormatVersion: \"4.3\"\n*FileVersion: \"1.0\"\n*LanguageVersion: English\n*LanguageEncoding: ISOLatin1\n" +
                "*PCFileName: \"XPS.PPD\"\n*Manufacturer: \"Test\"\n*Product: \"(Test)\"\n*ModelName: \"Test\"\n*ShortNickName: \"Test\"\n*NickName: \"Test\"\n*PSVersion: \"(3010.000) 0\"\n");
            // Adds 0.02 and scales by 0.72, taking hundredths of an inch to points, and prints two
            // decimals in the invariant culture. For example, 827 gives 827.02 × 0.72 = 595.4544,
            // written as "595.45".
            Func<int, string> pt = v => ((v + 0.02) * 0.72).ToString("0.00", CultureInfo.InvariantCulture);
            foreach (string kind in new[] { "PageSize", "PageRegion" })
            {
                p.AppendFormat("*OpenUI *{0}: PickOne\n*Default{0}: {1}\n", kind, papers[0].Item1);
                foreach (var s in papers) p.AppendFormat("*{0} {1}/{1}: \"<</PageSize[{2} {3}]>>setpagedevice\"\n", kind, s.Item1, pt(s.Item2), pt(s.Item3));
                p.AppendFormat("*CloseUI: *{0}\n", kind);
            }
            p.AppendFormat("*DefaultImageableArea: {0}\n*DefaultPaperDimension: {0}\n", papers[0].Item1);
            foreach (var s in papers) p.AppendFormat("*ImageableArea {0}/{0}: \"0 0 {1} {2}\"\n*PaperDimension {0}/{0}: \"{1} {2}\"\n", s.Item1, pt(s.Item2), pt(s.Item3));
            ppd = p.ToString();

            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Environment.SetEnvironmentVariable("CUPS_SERVER", "127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
            // Both kinds of thread are background threads, so the endless accept loop never keeps
            // the process alive.
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }

        static void Serve(TcpClient client)
        {
            using (client)
            using (Stream stream = client.GetStream())
            {
                // Serves request after request on one connection until the stream ends or a
                // request line is empty.
                for (string request = ReadLine(stream); !string.IsNullOrEmpty(request); request = ReadLine(stream))
                {
                    int length = 0;
                    bool chunked = false;
                    // Headers end at the blank line. Only Content-Length and Transfer-Encoding are
                    // read, with names compared in lower case.
                    for (string header = ReadLine(stream); !string.IsNullOrEmpty(header); header = ReadLine(stream))
                    {
                        string[] pair = header.Split(new[] { ':' }, 2);
                        string name = pair[0].Trim().ToLowerInvariant();
                        if (name == "content-length") length = int.Parse(pair[1].Trim());
                        if (name == "transfer-encoding") chunked = pair[1].Trim() == "chunked";
                    }
                    MemoryStream body = new MemoryStream();
                    if (chunked)
                    {
                        // Each chunk starts with its size in hex, and a size of 0 ends the body.
                        // The ReadLine after each chunk skips its line break, and the one after
                        // the loop skips the final empty line.
                        for (int size = Convert.ToInt32(ReadLine(stream), 16); size > 0; size = Convert.ToInt32(ReadLine(stream), 16))
                        {
                            Copy(stream, body, size);
                            ReadLine(stream);
                        }
                        ReadLine(stream);
                    }
                    else
                    {
                        Copy(stream, body, length);
                    }
                    byte[] reply = null;
                    string type = "application/ipp";
                    // A body under 8 bytes cannot hold what Reply reads, so such a POST gets a
                    // 404, like any other unmatched request.
                    if (request.StartsWith("POST") && body.Length >= 8)
                        reply = Reply(body.ToArray());
                    else if (request.StartsWith("GET") && request.Contains(".ppd"))
                    {
                        reply = Encoding.ASCII.GetBytes(ppd);
                        type = "text/plain";
                    }
                    string head = reply == null ? "HTTP/1.1 404 Not Found\r\nContent-Length: 0\r\n\r\n"
                        : "HTTP/1.1 200 OK\r\nContent-Type: " + type + "\r\nContent-Length: " + reply.Length + "\r\n\r\n";
                    byte[] bytes = Encoding.ASCII.GetBytes(head);
                    stream.Write(bytes, 0, bytes.Length);
                    if (reply != null) stream.Write(reply, 0, reply.Length);
                }
            }
        }

        // IPP answer: jobs get a job id, every other request the one printer.
        static byte[] Reply(byte[] request)
        {
            int operation = request[2] << 8 | request[3];
            MemoryStream reply = new MemoryStream();
            // Version 2.0 and status 0 come first, then bytes 4 to 7 of the request are copied to
            // the same place, followed by byte 1 ahead of the charset and language attributes.
            reply.Write(new byte[] { 2, 0, 0, 0, request[4], request[5], request[6], request[7], 1 }, 0, 9);
            Attribute(reply, 0x47, "attributes-charset", "utf-8");
            Attribute(reply, 0x48, "attributes-natural-language", "en");
            // These three operations get job id 1, and all but 0x06 also add to Jobs.
            if (operation == 0x02 || operation == 0x05 || operation == 0x06)
            {
                if (operation != 0x06) Interlocked.Increment(ref jobs);
                reply.WriteByte(2);
                Attribute(reply, 0x21, "job-id", new byte[] { 0, 0, 0, 1 });
            }
            else
            {
                reply.WriteByte(4);
                Attribute(reply, 0x42, "printer-name", Name);
                // Built from the current CUPS_SERVER, so the URI names the port the listener took.
                Attribute(reply, 0x45, "printer-uri-supported", "ipp://" + Environment.GetEnvironmentVariable("CUPS_SERVER") + "/printers/XPS");
                Attribute(reply, 0x45, "device-uri", "file:///dev/null");
                Attribute(reply, 0x21, "printer-type", new byte[] { 0, 0, 0, 0 });
                Attribute(reply, 0x23, "printer-state", new byte[] { 0, 0, 0, 3 });
            }
            reply.WriteByte(3);
            return reply.ToArray();
        }

        static void Attribute(Stream s, byte tag, string name, string value)
        {
            Attribute(s, tag, name, Encoding.UTF8.GetBytes(value));
        }

        /// <summary>
        /// Writes the tag byte, then the name length as two big-endian bytes and the name, then the
        /// value length and the value the same way.
        /// </summary>
        static void Attribute(Stream s, byte tag, string name, byte[] value)
        {
            byte[] n = Encoding.ASCII.GetBytes(name);
            s.WriteByte(tag);
            s.Write(new[] { (byte)(n.Length >> 8), (byte)n.Length }, 0, 2);
            s.Write(n, 0, n.Length);
            s.Write(new[] { (byte)(value.Length >> 8), (byte)value.Length }, 0, 2);
            s.Write(value, 0, value.Length);
        }

        static string ReadLine(Stream stream)
        {
            StringBuilder line = new StringBuilder();
            // Drops '\r' and stops at '\n'. At the end of the stream it returns what was read, or
            // null if nothing was.
            for (int b = stream.ReadByte(); b != '\n'; b = stream.ReadByte())
            {
                if (b < 0) return line.Length > 0 ? line.ToString() : null;
                if (b != '\r') line.Append((char)b);
            }
            return line.ToString();
        }

        static void Copy(Stream from, Stream to, int count)
        {
            byte[] buffer = new byte[count];
            // Reads until count bytes arrive or the stream ends; all count bytes of the buffer are
            // written, so bytes never received stay zero.
            for (int read = 0, n; read < count; read += n)
            {
                n = from.Read(buffer, read, count - read);
                if (n <= 0) break;
            }
            to.Write(buffer, 0, count);
        }
    }
}
