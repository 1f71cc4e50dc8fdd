using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using Xunit;

namespace ObraRo.Tests
{
    /// <summary>
    /// xUnit builds a new instance per test, so each test gets its own folder, certificate and
    /// server, and Dispose stops that server.
    /// </summary>
    public class MailServicesTests : IDisposable
    {
        readonly string folder = TestFolder.Create();
        readonly Process server;

        /// <summary>
        /// Starts the stand-in SMTP server (stubs/smtp_server.py) on a free loopback port with a
        /// fresh self-signed certificate, and points MailServices at it.
        /// </summary>
        public MailServicesTests()
        {
            string cert = Path.Combine(folder, "cert.pem");
            // -nodes leaves the key unencrypted, so the server loads it without a passphrase.
            Process.Start("openssl", "req -x509 -newkey rsa:2048 -nodes -days 1 -subj /CN=localhost -keyout "
                + Path.Combine(folder, "key.pem") + " -out " + cert).WaitForExit();
            // A self-signed certificate fails the usual chain check. The callback therefore
            // accepts exactly this certificate by its hash. The callback is process-wide, so
            // Dispose resets it.
            string expected = new X509Certificate2(cert).GetCertHashString();
            ServicePointManager.ServerCertificateValidationCallback =
                (sender, certificate, chain, errors) => certificate.GetCertHashString() == expected;

            // Port 0 lets the system pick a free port. The listener is stopped so the server can
            // bind that port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            // The account and password passed to the server match the ones set on MailServices
            // below. Received messages are written to the mail folder.
            ProcessStartInfo start = new ProcessStartInfo("/usr/bin/python3", string.Join(" ",
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "smtp_server.py"), port, cert,
                Path.Combine(folder, "key.pem"), "planner@example.com", "right", Path.Combine(folder, "mail")));
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            server = Process.Start(start);
            // Blocks until the server reports it is listening, so no test connects too early.
            Assert.Equal("listening", server.StandardOutput.ReadLine());

            MailServices.SmtpHost = "127.0.0.1";
            MailServices.SmtpPort = port;
            MailServices.SmtpEmail = "planner@example.com";
            MailServices.SmtpPassword = "right";
        }

        public void Dispose()
        {
            server.Kill();
            server.WaitForExit();
            ServicePointManager.ServerCertificateValidationCallback = null;
        }

        [Fact]
        public void SendMailDeliversTheMessageWithExistingAttachments()
        {
            string attachment = Path.Combine(folder, "plan.txt");
            File.WriteAllText(attachment, "the plan");

            Assert.True(MailServices.SendMail("team@example.com", "planner@example.com", "Weekly plan",
                "See the attached plan.", new[] { attachment, Path.Combine(folder, "missing.txt") }));
            Assert.Null(MailServices.Error);

            // Assert.Single requires exactly one delivered message.
            string message = File.ReadAllText(Assert.Single(Directory.GetFiles(Path.Combine(folder, "mail"))));
            Assert.Contains("team@example.com", message);
            Assert.Contains("From: planner@example.com", message);
            Assert.Contains("Subject: Weekly plan", message);
            Assert.Contains("See the attached plan.", message);
            Assert.Contains("plan.txt", message);
            Assert.DoesNotContain("missing.txt", message);
            // The attachment is closed again, so it can be opened for writing alone.
            File.Open(attachment, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
        }

        [Fact]
        public void WrongPasswordFails()
        {
            // The constructor sets the right password again for every test, so this change stays
            // inside this test.
            MailServices.SmtpPassword = "wrong";
            Assert.False(MailServices.SendMail("team@example.com", "planner@example.com", "Plan", "Body", null));
            Assert.NotNull(MailServices.Error);
        }

        [Fact]
        public void MalformedAddressFails()
        {
            Assert.False(MailServices.SendMail("not an address", "planner@example.com", "Plan", "Body", null));
            // Error holds the exception itself, here the FormatException from the malformed
            // address.
            Assert.IsType<FormatException>(MailServices.Error);
        }
    }
}
