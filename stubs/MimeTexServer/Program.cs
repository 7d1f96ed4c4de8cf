// Stand-in for the TeX rendering service (a renderer, not rebuilt): a small HTTP server on
// 127.0.0.1 that answers GET .../mimetex.cgi?<formula>, asked directly or as an HTTP proxy, with a
// plain GIF whose width follows the length of the formula.
// Usage: MimeTexServer PORT
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace MimeTexServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine("http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
            Serve(listener);
        }

        /// <summary>Answers requests, one connection at a time, until the listener stops.</summary>
        public static void Serve(TcpListener listener)
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    using (client)
                        Answer(client.GetStream());
                }
                catch (IOException)
                {
                }
            }
        }

        private static void Answer(NetworkStream stream)
        {
            StreamReader reader = new StreamReader(stream, Encoding.ASCII);
            string[] request = (reader.ReadLine() ?? string.Empty).Split(' ');
            while (!string.IsNullOrEmpty(reader.ReadLine()))
            {
            }
            const string script = "/mimetex.cgi?";
            int query = request.Length > 1 ? request[1].IndexOf(script, StringComparison.Ordinal) : -1;
            byte[] body = query < 0 ? new byte[0] : Render(Uri.UnescapeDataString(request[1].Substring(query + script.Length)));
            string head = (query < 0 ? "HTTP/1.1 404 Not Found" : "HTTP/1.1 200 OK\r\nContent-Type: image/gif")
                + "\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n";
            stream.Write(Encoding.ASCII.GetBytes(head));
            stream.Write(body);
        }

        /// <summary>A blank two-colour GIF, 8 pixels wide a character of the formula and 16 high.</summary>
        public static byte[] Render(string formula)
        {
            int width = 8 * Math.Max(1, formula.Length), height = 16;
            List<byte> gif = new List<byte>(Encoding.ASCII.GetBytes("GIF89a"));
            gif.AddRange(new byte[] { (byte)width, (byte)(width >> 8), (byte)height, 0, 0x80, 0, 0, 255, 255, 255, 0, 0, 0 });
            gif.AddRange(new byte[] { 0x2C, 0, 0, 0, 0, (byte)width, (byte)(width >> 8), (byte)height, 0, 0, 2 });
            // LZW codes of 3 bits, packed from the low bit: a clear code (4) before every two pixels
            // keeps the code table from growing, so the width never changes; 5 ends the data.
            List<byte> data = new List<byte>();
            int bits = 0, count = 0;
            for (int i = 0; i <= width * height; i++)
            {
                foreach (int code in i == width * height ? new[] { 5 } : i % 2 == 0 ? new[] { 4, 0 } : new[] { 0 })
                {
                    bits |= code << count;
                    for (count += 3; count >= 8; count -= 8, bits >>= 8)
                        data.Add((byte)bits);
                }
            }
            if (count > 0)
                data.Add((byte)bits);
            for (int i = 0; i < data.Count; i += 255)
            {
                gif.Add((byte)Math.Min(255, data.Count - i));
                gif.AddRange(data.GetRange(i, Math.Min(255, data.Count - i)));
            }
            gif.AddRange(new byte[] { 0, 0x3B });
            return gif.ToArray();
        }
    }
}
