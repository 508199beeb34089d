// A stand-in for DorleRa's licence server, which can't be had here: it refuses every request with a reason.
// `mono LicenseServer.exe PORT` serves http://127.0.0.1:PORT/.
using System.Net;
using System.Text;
using System.Threading;

public static class LicenseServer
{
    public static int Requests;

    public static void Main(string[] args)
    {
        Start("http://127.0.0.1:" + args[0] + "/");
        Thread.Sleep(Timeout.Infinite);
    }

    public static void Start(string sPrefix)
    {
        var listener = new HttpListener();
        listener.Prefixes.Add(sPrefix);
        listener.Start();
        new Thread(() =>
        {
            while (true)
            {
                HttpListenerContext ctx = listener.GetContext();
                Interlocked.Increment(ref Requests);
                ctx.Response.StatusCode = 403;
                ctx.Response.Close(Encoding.UTF8.GetBytes("This license server refuses every request (" + ctx.Request.Url.AbsolutePath + ")."), false);
            }
        }) { IsBackground = true }.Start();
    }
}
