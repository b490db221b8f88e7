/*
 * A loopback HttpListener serving files from the update-server folder; the constructor starts
 * Serve on the thread pool, and Dispose closes the listener, which ends that loop.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Updater.Tests
{
  // Serves stubs/update-server, copied beside the tests, on a loopback port of its own
  internal sealed class SampleServer : IDisposable
  {
    public static readonly string Folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "update-server");

    private readonly HttpListener _listener = new HttpListener();

    public SampleServer()
    {
      Url = "http://127.0.0.1:" + FreePort() + "/";
      _listener.Prefixes.Add(Url);
      _listener.Start();
      Task.Run(Serve);
    }

    public string Url { get; }

    public string UserAgent { get; private set; }

    public static int FreePort()
    {
      // Port 0 lets the OS pick a free loopback port; stopping at once frees it for the
      // HttpListener to take.
      var tcpListener = new TcpListener(IPAddress.Loopback, 0);
      tcpListener.Start();
      var port = ((IPEndPoint)tcpListener.LocalEndpoint).Port;
      tcpListener.Stop();
      return port;
    }

    private async Task Serve()
    {
      while (true)
      {
        HttpListenerContext context;
        try
        {
          context = await _listener.GetContextAsync();
        }
        catch (Exception)
        {
          // GetContextAsync throws once Dispose closes the listener, which ends the loop.
          return;
        }
        UserAgent = context.Request.UserAgent;
        // The URL path maps straight onto the folder, e.g. /updtr1/updateconfig.xml to
        // update-server/updtr1/updateconfig.xml; anything not found gets 404.
        var filePath = Path.Combine(Folder, context.Request.Url.AbsolutePath.TrimStart('/'));
        if (File.Exists(filePath))
        {
          var bytes = File.ReadAllBytes(filePath);
          context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        }
        else
        {
          context.Response.StatusCode = 404;
        }
        context.Response.Close();
      }
    }

    public void Dispose()
    {
      _listener.Close();
    }
  }
}
