// Stand-in for the game's receipt server, which can't be had here: a small HTTP server on 127.0.0.1.
// GET <base>/payload answers a new payload and remembers it; POST <base>/v/unityIAP with the form field RECEIPT
// answers "true" when the receipt carries a payload that this server issued, and "false" otherwise.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Web;

public class ReceiptServer : IDisposable
{
    readonly HttpListener listener = new HttpListener();
    readonly HashSet<string> issued = new HashSet<string>();

    public ReceiptServer(int port)
    {
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        new Thread(Serve) { IsBackground = true }.Start();
    }

    public static void Main(string[] args)
    {
        int port = args.Length > 0 ? int.Parse(args[0]) : 5080;
        new ReceiptServer(port);
        Console.WriteLine("Receipt server stand-in on http://127.0.0.1:" + port + "/ (Ctrl+C ends it)");
        Thread.Sleep(Timeout.Infinite);
    }

    void Serve()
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
                return;
            }
            string answer = Answer(context.Request);
            Console.WriteLine("[receipt server] " + context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath + " -> " + answer);
            byte[] bytes = Encoding.UTF8.GetBytes(answer ?? "not found");
            context.Response.StatusCode = answer == null ? 404 : 200;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }

    string Answer(HttpListenerRequest request)
    {
        string path = request.Url.AbsolutePath;
        if (request.HttpMethod == "GET" && path.EndsWith("/payload"))
        {
            string payload = Guid.NewGuid().ToString("N");
            lock (issued)
            {
                issued.Add(payload);
            }
            return payload;
        }
        if (request.HttpMethod == "POST" && path.EndsWith("/v/unityIAP"))
        {
            string form = new StreamReader(request.InputStream).ReadToEnd();
            return IsIssued(HttpUtility.ParseQueryString(form)["RECEIPT"]) ? "true" : "false";
        }
        return null;
    }

    bool IsIssued(string receipt)
    {
        try
        {
            JsonElement payload;
            if (receipt == null || !JsonDocument.Parse(receipt).RootElement.TryGetProperty("Payload", out payload) || payload.ValueKind != JsonValueKind.String)
            {
                return false;
            }
            lock (issued)
            {
                return issued.Contains(payload.GetString());
            }
        }
        catch (JsonException)
        {
            return false;
        }
    }

    public void Dispose()
    {
        listener.Close();
    }
}
