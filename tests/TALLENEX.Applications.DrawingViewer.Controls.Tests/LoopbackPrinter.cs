using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace TALLENEX.Applications.DrawingViewer.Controls.Tests
{
    /// <summary>
    /// A printer for the tests: a print server on 127.0.0.1 that the printing system finds
    /// through CUPS_SERVER. It offers one printer, takes every job and keeps the operations asked.
    /// </summary>
    internal static class LoopbackPrinter
    {
        private static readonly List<int> operations = new List<int>();

        public static void Start()
        {
            if (Environment.GetEnvironmentVariable("CUPS_SERVER") != null)
            {
                return;
            }
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Environment.SetEnvironmentVariable("CUPS_SERVER", "127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Print jobs taken so far (IPP Print-Job or Send-Document).
        /// </summary>
        public static int Jobs
        {
            get { lock (operations) { return operations.FindAll(o => o == 0x02 || o == 0x06).Count; } }
        }

        private static void Serve(TcpClient client)
        {
            using (client)
            using (Stream stream = client.GetStream())
            {
                string request;
                while ((request = ReadLine(stream)) != null && request.Length > 0)
                {
                    int length = 0;
                    bool chunked = false;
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
                    byte[] reply = request.StartsWith("POST") && body.Length >= 8 ? Reply(body.ToArray()) : null;
                    string head = reply == null ? "HTTP/1.1 404 Not Found\r\nContent-Length: 0\r\n\r\n"
                        : "HTTP/1.1 200 OK\r\nContent-Type: application/ipp\r\nContent-Length: " + reply.Length + "\r\n\r\n";
                    byte[] bytes = Encoding.ASCII.GetBytes(head);
                    stream.Write(bytes, 0, bytes.Length);
                    if (reply != null) stream.Write(reply, 0, reply.Length);
                }
            }
        }

        // IPP answer: jobs get a job id, every other request the one printer "Test".
        private static byte[] Reply(byte[] request)
        {
            int operation = request[2] << 8 | request[3];
            lock (operations) { operations.Add(operation); }
            MemoryStream reply = new MemoryStream();
            reply.Write(new byte[] { 2, 0, 0, 0, request[4], request[5], request[6], request[7], 1 }, 0, 9);
            Attribute(reply, 0x47, "attributes-charset", Encoding.ASCII.GetBytes("utf-8"));
            Attribute(reply, 0x48, "attributes-natural-language", Encoding.ASCII.GetBytes("en"));
            if (operation == 0x02 || operation == 0x05 || operation == 0x06)
            {
                reply.WriteByte(2);
                Attribute(reply, 0x21, "job-id", new byte[] { 0, 0, 0, 1 });
            }
            else
            {
                reply.WriteByte(4);
                Attribute(reply, 0x42, "printer-name", Encoding.ASCII.GetBytes("Test"));
                Attribute(reply, 0x45, "printer-uri-supported", Encoding.ASCII.GetBytes("ipp://" + Environment.GetEnvironmentVariable("CUPS_SERVER") + "/printers/Test"));
                Attribute(reply, 0x21, "printer-type", new byte[] { 0, 0, 0, 0 });
                Attribute(reply, 0x23, "printer-state", new byte[] { 0, 0, 0, 3 });
            }
            reply.WriteByte(3);
            return reply.ToArray();
        }

        private static void Attribute(Stream s, byte tag, string name, byte[] value)
        {
            byte[] n = Encoding.ASCII.GetBytes(name);
            s.WriteByte(tag);
            s.Write(new[] { (byte)(n.Length >> 8), (byte)n.Length }, 0, 2);
            s.Write(n, 0, n.Length);
            s.Write(new[] { (byte)(value.Length >> 8), (byte)value.Length }, 0, 2);
            s.Write(value, 0, value.Length);
        }

        private static string ReadLine(Stream stream)
        {
            StringBuilder line = new StringBuilder();
            for (int b = stream.ReadByte(); b != '\n'; b = stream.ReadByte())
            {
                if (b < 0) return line.Length > 0 ? line.ToString() : null;
                if (b != '\r') line.Append((char)b);
            }
            return line.ToString();
        }

        private static void Copy(Stream from, Stream to, int count)
        {
            byte[] buffer = new byte[count];
            for (int read = 0, n; read < count; read += n)
            {
                n = from.Read(buffer, read, count - read);
                if (n <= 0) break;
            }
            to.Write(buffer, 0, count);
        }
    }
}
