/*
 * Tests run WikiHost's Format on page text while a formula-rendering server runs in the test
 * process on a free loopback port. Making that server the default web proxy routes the formatter's
 * HTTP requests to it. Rendered images are written under a fresh temporary directory, which
 * Dispose deletes after stopping the server.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;
using Wiki = WikiHost.Program;

namespace Tests
{
    public class WikiTests : IDisposable
    {
        private readonly string publicDirectory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")) + "/";
        /// <summary>
        /// Port 0 lets the system choose a free port, which is read back from LocalEndpoint for the
        /// proxy address.
        /// </summary>
        private readonly TcpListener server = new TcpListener(IPAddress.Loopback, 0);

        public WikiTests()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            Directory.CreateDirectory(publicDirectory);
            server.Start();
            new Thread(() => MimeTexServer.Program.Serve(server)) { IsBackground = true }.Start();
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)server.LocalEndpoint).Port);
        }

        public void Dispose()
        {
            server.Stop();
            Directory.Delete(publicDirectory, true);
        }

        private string Format(string text)
        {
            return Wiki.Format(text, "Page", publicDirectory);
        }

        [Fact]
        public void Each_fpcode_block_becomes_a_widget_of_its_own()
        {
            // Tags match regardless of case; each block is numbered in order (fpsldiv0 and fpsl0,
            // then 1), and its code is HTML-escaped and wrapped in nowiki.
            string page = Format("a <fpcode>+:<1, 2></fpcode> b <FPCODE>Def sq = * o [id, id]\nsq:3</FPCODE>");
            Assert.DoesNotContain("fpcode>", page, StringComparison.OrdinalIgnoreCase);
            Assert.Matches("^a <nowiki><div id=\"fpsldiv0\">.*\\+:&lt;1, 2&gt;.*<object id=\"fpsl0\".*</nowiki> b <nowiki>"
                + "<div id=\"fpsldiv1\">.*Def sq = \\* o \\[id, id\\]\nsq:3.*<object id=\"fpsl1\".*</nowiki>$", page);
        }

        [Fact]
        public void A_page_without_blocks_stays_as_it_is()
        {
            Assert.Equal("plain <b>text</b> & [[Link]]", Format("plain <b>text</b> & [[Link]]"));
        }

        [Fact]
        public void A_formula_becomes_the_image_the_service_renders_once()
        {
            string page = Format("<math>x^2</math>");
            Match reference = Regex.Match(page, @"^\[image\|\|\{UP\}(TeXImageCache\\\d+\.gif)\|\]$");
            Assert.True(reference.Success, page);
            Assert.Equal(MimeTexServer.Program.Render("x^2"), File.ReadAllBytes(publicDirectory + reference.Groups[1].Value));
            string escaped = Format(@"<math>a + b \# c & d</math>");
            // Substring removes the 12-character "[image||{UP}" prefix and the 2-character "|]"
            // suffix to leave the file path.
            Assert.Equal(MimeTexServer.Program.Render(@"a + b \# c & d"), File.ReadAllBytes(publicDirectory + escaped.Substring(12, escaped.Length - 14)));
            // With the server stopped, the same formula still gives the same reference, so a
            // rendered formula is served from the cache.
            server.Stop();
            Assert.Equal(page, Format("<math>x^2</math>"));
        }

        [Fact]
        public void A_formula_the_service_cannot_render_gets_the_error_note()
        {
            // With no service, the image reference is still produced and the error note follows
            // it.
            server.Stop();
            Assert.Matches(@"^\[image\|\|\{UP\}TeXImageCache\\\d+\.gif\|\]Ошибка сервиса преобразования\.$", Format("<math>y^3</math>"));
        }
    }
}
