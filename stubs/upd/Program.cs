// Stand-in for upd.exe, the self-update program that the update server serves and the updater's
// SelfUpdate starts as: upd.exe {SelfUpdatePath} {the exe's name on the server} {the running exe}.
// It downloads the new exe, puts it in place of the running one once the updater has let go of it,
// and starts it.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;

namespace Updater.Upd
{
  public static class Program
  {
    public static void Main(string[] args)
    {
      var downloaded = args[2] + ".new";
      using (var client = new WebClient())
      {
        client.Headers["UserAgent"] = "updaterhasfhbrrj";
        client.DownloadFile(Path.Combine(args[0], args[1]), downloaded);
      }
      for (var attempt = 1; ; attempt++)
      {
        try
        {
          File.Copy(downloaded, args[2], true);
          break;
        }
        catch (Exception) when (attempt < 60)
        {
          Thread.Sleep(500);
        }
      }
      File.Delete(downloaded);
      Process.Start(args[2]);
    }
  }
}
