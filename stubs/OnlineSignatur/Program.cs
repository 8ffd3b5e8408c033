/*
 * Stand-in for the online signing service that ZertifikatdienstOnline calls. Listens on
 * http://127.0.0.1:<port>/ (default 8089), takes the JSON {"password","to_be_signed"} (Base64URL
 * text) at a path ending in /Sign, signs the decoded text with its own RSA key (RSA/SHA-256, kept
 * beside the exe) and answers the signature in standard Base64 as the whole body.
 */
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace OnlineSignatur
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            string port = args.Length > 0 ? args[0] : "8089";
            string schluesseldatei = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "OnlineSignatur.key");
            var rsa = new RSACryptoServiceProvider(2048);
            if (File.Exists(schluesseldatei))
                rsa.FromXmlString(File.ReadAllText(schluesseldatei));
            else
                File.WriteAllText(schluesseldatei, rsa.ToXmlString(true));

            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("Signaturdienst auf http://127.0.0.1:" + port + "/");
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                int status = 200;
                string antwort;
                string json = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                Match text = Regex.Match(json, "\"to_be_signed\"\\s*:\\s*\"([A-Za-z0-9_=-]*)\"");
                if (context.Request.HttpMethod != "POST" || !context.Request.Url.AbsolutePath.EndsWith("/Sign") || !text.Success)
                {
                    status = 400;
                    antwort = "Erwartet: POST .../Sign mit {\"password\",\"to_be_signed\"}";
                }
                else
                {
                    string base64 = text.Groups[1].Value.Replace('-', '+').Replace('_', '/');
                    byte[] zuSignieren = Convert.FromBase64String(base64);
                    antwort = Convert.ToBase64String(rsa.SignData(zuSignieren, "SHA256"));
                    Console.WriteLine("Signiert: " + Encoding.UTF8.GetString(zuSignieren));
                }
                byte[] body = Encoding.UTF8.GetBytes(antwort);
                context.Response.StatusCode = status;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }
    }
}
