// Stand-in for the ZenneVio update server, which is not available here: a small HttpListener
// server that answers the update check of Updater.exe and serves the release files it names.
// Usage: UpdateServer.exe <releases folder> [prefix, default http://localhost:8765/]
// The folder holds Software/<version>/<one file> and Firmware/<version>/<one file>.
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

public static class UpdateServer
{
    public static void Main(string[] args)
    {
        Start(args[0], args.Length > 1 ? args[1] : "http://localhost:8765/");
        Console.WriteLine("Update server stand-in serving " + args[0]);
        Thread.Sleep(Timeout.Infinite);
    }

    /// <summary>Starts serving the releases folder; stop it with the listener's Stop().</summary>
    public static HttpListener Start(string releases, string prefix)
    {
        HttpListener listener = new HttpListener();
        listener.Prefixes.Add(prefix);
        listener.Start();
        Thread thread = new Thread(() =>
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return; // stopped
                }
                try
                {
                    Answer(context, Path.GetFullPath(releases));
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(e.Message);
                }
            }
        });
        thread.IsBackground = true;
        thread.Start();
        return listener;
    }

    // GET ...?type=Software|Firmware&version=V answers the newest release of the type when it is newer than V;
    // GET /files/<type>/<version>/<file> serves that release file.
    private static void Answer(HttpListenerContext context, string releases)
    {
        HttpListenerRequest request = context.Request;
        HttpListenerResponse response = context.Response;
        string type = request.QueryString["type"];
        string path = Uri.UnescapeDataString(request.Url.AbsolutePath);
        byte[] body;
        if (type != null)
        {
            string newest = null;
            string folder = Path.Combine(releases, type);
            if (type.All(char.IsLetter) && Directory.Exists(folder))
            {
                newest = Directory.GetDirectories(folder).Select(Path.GetFileName)
                    .OrderBy(v => v, Comparer<string>.Create(CompareVersions)).LastOrDefault();
            }
            string answer = "<UpToDate />";
            if (newest != null && CompareVersions(newest, request.QueryString["version"] ?? "") > 0)
            {
                string file = Directory.GetFiles(Path.Combine(folder, newest)).First();
                string url = request.Url.GetLeftPart(UriPartial.Authority) + "/files/" + type + "/" + newest + "/" + Uri.EscapeDataString(Path.GetFileName(file));
                answer = string.Format("<Update NewVersion=\"{0}\" URL=\"{1}\" Checksum=\"{2}\" />", newest, url, Md5(file));
            }
            body = Encoding.UTF8.GetBytes(answer);
            response.ContentType = "text/xml; charset=utf-8";
        }
        else if (path.StartsWith("/files/") && !path.Contains("..") && File.Exists(Path.Combine(releases, path.Substring(7))))
        {
            body = File.ReadAllBytes(Path.Combine(releases, path.Substring(7)));
        }
        else
        {
            response.StatusCode = 404;
            body = new byte[0];
        }
        response.ContentLength64 = body.Length;
        response.OutputStream.Write(body, 0, body.Length);
        response.Close();
    }

    // Dotted numbers compared part by part: 1.1.0.0 > 1.0.0.0, 20090101 > 20080801.
    private static int CompareVersions(string a, string b)
    {
        long[] x = Parts(a), y = Parts(b);
        for (int i = 0; i < Math.Max(x.Length, y.Length); i++)
        {
            int c = (i < x.Length ? x[i] : 0).CompareTo(i < y.Length ? y[i] : 0);
            if (c != 0)
            {
                return c;
            }
        }
        return 0;
    }

    private static long[] Parts(string version)
    {
        return version.Split('.').Select(p => { long n; return long.TryParse(p, out n) ? n : 0; }).ToArray();
    }

    private static string Md5(string file)
    {
        using (MD5 md5 = MD5.Create())
        {
            return BitConverter.ToString(md5.ComputeHash(File.ReadAllBytes(file))).Replace("-", "").ToLowerInvariant();
        }
    }
}
