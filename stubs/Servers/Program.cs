// Stand-in for the game's login server (login.example), score server (scores.example) and www.google.com (only connected to).
// Usage: mono Servers.exe [port, default 80] [accounts file, default accounts.txt beside this exe: lines "name password"].
// Listens on all interfaces (Mono's HttpListener binds "*" prefixes to 0.0.0.0), since the Host header names the three hosts.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Security.Cryptography;
using System.Text;

static class Program
{
    static string accounts;
    static readonly string[] zones = { "architect", "castle", "city", "forest", "ice", "lava", "rain", "space", "tropical", "virtual" };
    static readonly Dictionary<string, Dictionary<string, string>> saves = new Dictionary<string, Dictionary<string, string>>();
    static readonly Dictionary<Tuple<string, string, string>, double> times = new Dictionary<Tuple<string, string, string>, double>();

    static void Main(string[] args)
    {
        string port = args.Length > 0 ? args[0] : "80";
        accounts = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "accounts.txt");
        var listener = new HttpListener();
        listener.Prefixes.Add("http://*:" + port + "/");
        listener.Start();
        Console.WriteLine("Servers stand-in: port " + port + ", accounts " + accounts);
        while (true)
        {
            HttpListenerContext c = listener.GetContext();
            var q = c.Request.QueryString;
            string answer;
            try
            {
                answer = Answer(c.Request.Url.AbsolutePath, k => q[k] ?? "");
            }
            catch (Exception e)
            {
                answer = "ERROR " + e.Message;
            }
            Console.WriteLine(c.Request.Url + " -> " + answer);
            byte[] data = Encoding.UTF8.GetBytes(answer);
            c.Response.ContentType = answer.StartsWith("<") ? "text/xml" : "text/plain";
            c.Response.OutputStream.Write(data, 0, data.Length);
            c.Response.Close();
        }
    }

    static string Answer(string path, Func<string, string> q)
    {
        string name = q("name"), password = Password(name);
        switch (path)
        {
            case "/login_check.php":
                return password != null && q("verify") == Md5(password) ? "SUCCESS" : "FAILED";
            case "/get_scores.php":
                Dictionary<string, string> s = Save(name);
                return "<scores>" + string.Concat(s.Select(p => "<" + p.Key + ">" + p.Value + "</" + p.Key + ">")) + "</scores>";
            case "/submit_data.php":
                s = Save(name);
                s[q("zone")] = int.Parse(q("score")).ToString();
                s["money"] = int.Parse(q("money")).ToString();
                s["lvls"] = q("lvls");
                var key = Tuple.Create(q("zone"), q("level"), name);
                double t = double.Parse(q("time"), CultureInfo.InvariantCulture), old;
                if (!times.TryGetValue(key, out old) || t < old)
                    times[key] = t;
                return "OK";
            case "/get_top5.php":
                return "<top5>" + string.Concat(times.Where(p => p.Key.Item1 == q("zone") && p.Key.Item2 == q("level")).OrderBy(p => p.Value).Take(5)
                    .Select(p => "<score name=\"" + SecurityElement.Escape(p.Key.Item3) + "\">" + p.Value.ToString(CultureInfo.InvariantCulture) + "</score>")) + "</top5>";
        }
        return "OK";
    }

    static Dictionary<string, string> Save(string name)
    {
        Dictionary<string, string> s;
        if (!saves.TryGetValue(name, out s))
        {
            saves[name] = s = zones.ToDictionary(z => z, z => "0");
            s["money"] = "0";
            s["lvls"] = "0000000000";
        }
        return s;
    }

    static string Password(string name)
    {
        foreach (string line in File.ReadLines(accounts))
        {
            string[] f = line.Trim().Split(new[] { ' ' }, 2);
            if (f.Length == 2 && f[0] == name)
                return f[1];
        }
        return null;
    }

    static string Md5(string value)
    {
        using (var md5 = MD5.Create())
            return string.Concat(md5.ComputeHash(Encoding.ASCII.GetBytes(value)).Select(b => b.ToString("x2")));
    }
}
