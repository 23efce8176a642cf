// Stand-in for the operator's metrics server: listens on 127.0.0.1, prints each request it receives and answers it
// with a JSON object. Usage: MetricsServer [port] [--fail] (--fail answers every request with an error status). It ends
// when its standard input closes.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading;

int l_Port = args.Length > 0 && int.TryParse(args[0], out int l_Arg) ? l_Arg : 8099;
bool l_Fail = Array.IndexOf(args, "--fail") >= 0;
var l_Listener = new HttpListener();
l_Listener.Prefixes.Add($"http://127.0.0.1:{l_Port}/");
l_Listener.Start();
Console.WriteLine($"metrics server listening on http://127.0.0.1:{l_Port}");
Console.Out.Flush();
new Thread(() => { Console.In.ReadToEnd(); Environment.Exit(0); }) { IsBackground = true }.Start();

while (true)
{
    HttpListenerContext l_Context = l_Listener.GetContext();
    string l_Body = new StreamReader(l_Context.Request.InputStream, Encoding.UTF8).ReadToEnd();
    int l_Count = 0;
    try
    {
        using JsonDocument l_Doc = JsonDocument.Parse(l_Body);
        l_Count = l_Doc.RootElement.ValueKind == JsonValueKind.Array ? l_Doc.RootElement.GetArrayLength() : 1;
    }
    catch (JsonException)
    {
    }
    Console.WriteLine($"{l_Context.Request.HttpMethod} {l_Context.Request.Url.AbsolutePath}: {l_Count} item(s) {l_Body}");
    Console.Out.Flush();

    byte[] l_Answer = Encoding.UTF8.GetBytes(l_Fail ? "{\"status\":\"error\"}" : $"{{\"status\":\"ok\",\"received\":{l_Count}}}");
    l_Context.Response.StatusCode = l_Fail ? 500 : 200;
    l_Context.Response.ContentType = "application/json";
    l_Context.Response.OutputStream.Write(l_Answer, 0, l_Answer.Length);
    l_Context.Response.Close();
}
