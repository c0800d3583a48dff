/*
 * Tests the error-mail path against LoopbackSmtp, a minimal SMTP responder on loopback port 25
 * that runs on a background thread and records RCPT addresses and DATA text. The first test writes
 * encrypted settings where an updstart.bat beside the library points, raises two errors, and
 * checks the dialogs and the single mail sent. DismissDialogs closes modal dialogs while a call
 * runs so they cannot block the test; PrintingTests reuses it. Body turns a captured message back
 * into text. Parallel runs are switched off for the assembly, so the fixed port and the shared
 * script file serve one test at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using TeighaUtils;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TeighaUtils.Tests
{
    public class MailTests
    {
        /// <summary>A mail server on 127.0.0.1:25 that takes every message and keeps it.</summary>
        sealed class LoopbackSmtp : IDisposable
        {
            /// <summary>
            /// The port is fixed, so only one instance can listen at a time; Start throws a
            /// SocketException if the port is taken.
            /// </summary>
            readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 25);
            /// <summary>
            /// Filled from the server thread under a lock on each list, and read by the test after
            /// the mailing call returns.
            /// </summary>
            public readonly List<string> Recipients = new List<string>();
            public readonly List<string> Messages = new List<string>();

            public LoopbackSmtp()
            {
                listener.Start();
                // Accepting on a background thread keeps the test thread free and lets the process
                // exit. Stopping the listener makes AcceptTcpClient throw, which ends the loop
                // quietly.
                new Thread(() =>
                {
                    try
                    {
                        while (true) Serve(listener.AcceptTcpClient());
                    }
                    catch (SocketException) { }
                    catch (ObjectDisposedException) { }
                }) { IsBackground = true }.Start();
            }

            /// <summary>
            /// Handles one connection at a time with fixed replies. EHLO advertises AUTH so the
            /// client logs in. AUTH LOGIN sends two prompts and discards the two lines that follow.
            /// RCPT keeps the text after ':' without spaces or angle brackets.
            /// </summary>
            void Serve(TcpClient client)
            {
                using (client)
                using (StreamReader r = new StreamReader(client.GetStream(), Encoding.ASCII))
                using (StreamWriter w = new StreamWriter(client.GetStream(), Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true })
                {
                    w.WriteLine("220 localhost");
                    for (string line = r.ReadLine(); line != null; line = r.ReadLine())
                    {
                        string cmd = line.ToUpperInvariant();
                        if (cmd.StartsWith("EHLO")) { w.WriteLine("250-localhost"); w.WriteLine("250 AUTH PLAIN LOGIN"); }
                        else if (cmd.StartsWith("AUTH LOGIN")) { w.WriteLine("334 VXNlcm5hbWU6"); r.ReadLine(); w.WriteLine("334 UGFzc3dvcmQ6"); r.ReadLine(); w.WriteLine("235 OK"); }
                        else if (cmd.StartsWith("AUTH")) w.WriteLine("235 OK");
                        else if (cmd.StartsWith("RCPT")) { lock (Recipients) Recipients.Add(line.Substring(line.IndexOf(':') + 1).Trim(' ', '<', '>')); w.WriteLine("250 OK"); }
                        else if (cmd.StartsWith("DATA"))
                        {
                            w.WriteLine("354 go on");
                            StringBuilder data = new StringBuilder();
                            // The message ends at a line holding only '.'. Each line is stored
                            // again with CRLF, so header and body stay split by a blank line for
                            // Body.
                            for (string d = r.ReadLine(); d != null && d != "."; d = r.ReadLine()) data.Append(d).Append("\r\n");
                            lock (Messages) Messages.Add(data.ToString());
                            w.WriteLine("250 OK");
                        }
                        else if (cmd.StartsWith("QUIT")) { w.WriteLine("221 bye"); return; }
                        else w.WriteLine("250 OK");
                    }
                }
            }

            public void Dispose() { listener.Stop(); }
        }

        /// <summary>The text of a mail body in base64 or quoted-printable.</summary>
        static string Body(string message)
        {
            // If the header contains "base64" anywhere, the body has its whitespace stripped and
            // is decoded as base64. Otherwise it is read as quoted-printable: soft breaks "=\r\n"
            // are dropped, each =XX becomes the byte with hex value XX, and an '=' in the last two
            // characters stays literal. The bytes are then read as UTF-8.
            int split = message.IndexOf("\r\n\r\n");
            string head = message.Substring(0, split), body = message.Substring(split + 4);
            if (head.IndexOf("base64", StringComparison.OrdinalIgnoreCase) >= 0)
                return Encoding.UTF8.GetString(Convert.FromBase64String(string.Concat(body.Where(c => !char.IsWhiteSpace(c)))));
            body = body.Replace("=\r\n", "");
            List<byte> bytes = new List<byte>();
            for (int i = 0; i < body.Length; i++)
            {
                if (body[i] == '=' && i + 2 < body.Length) { bytes.Add(Convert.ToByte(body.Substring(i + 1, 2), 16)); i += 2; }
                else bytes.Add((byte)body[i]);
            }
            return Encoding.UTF8.GetString(bytes.ToArray());
        }

        /// <summary>Closes each dialog that opens while the action runs; returns their captions.</summary>
        internal static List<string> DismissDialogs(Action action)
        {
            // A WinForms timer ticks only while messages are pumped, which happens inside a modal
            // dialog's own loop during the action. Every 50 ms it closes every open modal form and
            // adds its caption, so two captions mean two dialogs.
            List<string> captions = new List<string>();
            using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 })
            {
                timer.Tick += (s, e) =>
                {
                    foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                    {
                        captions.Add(f.Text);
                        f.Close();
                    }
                };
                timer.Start();
                action();
            }
            return captions;
        }

        [Fact]
        public void FirstErrorIsShownAndMailedWithTheEncryptedServerSettings()
        {
            string serverDir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(serverDir);
            string settingsFile = Path.Combine(serverDir, MailConfig.c_NameMailConfigFile);
            new MailConfig { Server = "127.0.0.1", From = "robot@example.test", Pass = "secret", To = "a@example.test | b@example.test", Caption = "Сбой" }.Save(settingsFile);
            // The saved file must not contain the sender in plain text.
            Assert.DoesNotContain("robot@example.test", File.ReadAllText(settingsFile));

            string script = Path.Combine(Path.GetDirectoryName(typeof(MailConfig).Assembly.Location), "updstart.bat");
            // MailError is expected to find the settings through the server_path set in
            // updstart.bat beside its assembly. The finally block removes the script and directory
            // even when an assertion fails.
            File.WriteAllText(script, "@echo off\r\nset server_path=" + serverDir + "\r\n");
            try
            {
                using (LoopbackSmtp smtp = new LoopbackSmtp())
                {
                    // Both errors show a dialog, but Assert.Single below shows only the first one
                    // is mailed. The "a | b" To value becomes two RCPT recipients.
                    List<string> shown = DismissDialogs(() => MailError.error("Печать прервана"));
                    List<string> shownAgain = DismissDialogs(() => MailError.error("Второй сбой"));

                    Assert.Equal(new[] { "Аварийная ситуация" }, shown);
                    Assert.Equal(new[] { "Аварийная ситуация" }, shownAgain);
                    Assert.Equal(new[] { "a@example.test", "b@example.test" }, smtp.Recipients);
                    string body = Body(Assert.Single(smtp.Messages));
                    Assert.Contains("Печать прервана", body);
                    Assert.Contains(Environment.MachineName, body);
                    Assert.True(MailError.CloseForm());
                }
            }
            finally
            {
                File.Delete(script);
                Directory.Delete(serverDir, true);
            }
        }

        [Fact]
        public void SettingsReadBackOnlyFromAnIntactEncryptedFile()
        {
            string file = Path.GetTempFileName();
            try
            {
                new MailConfig { Server = "127.0.0.1", To = "x@example.test" }.Save(file);
                MailConfig read = MailConfig.Load(file);
                Assert.Equal("127.0.0.1", read.Server);
                Assert.Equal("x@example.test", read.To);

                byte[] bytes = File.ReadAllBytes(file);
                // Flipping bits in the last byte must make Load return null, and a file that does
                // not exist must return null as well.
                bytes[bytes.Length - 1] ^= 0x5A;
                File.WriteAllBytes(file, bytes);
                Assert.Null(MailConfig.Load(file));
                Assert.Null(MailConfig.Load(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())));
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
