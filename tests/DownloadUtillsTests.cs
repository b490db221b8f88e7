/*
 * Runs DownloadUtills against a local SampleServer: one test reads the config and then the patch
 * description it points to, the other checks that a 404 and a port with no listener both throw
 * WebException.
 */
using System;
using System.Linq;
using System.Net;
using Updater.UtillsClasses;
using Xunit;

namespace Updater.Tests
{
  public class DownloadUtillsTests
  {
    [Fact]
    public void ReadsTheSampleConfigAndPatchInfoOverHttp()
    {
      using (var server = new SampleServer())
      {
        var config = DownloadUtills.GetUpdateConfig(server.Url + "updtr1/");
        // SampleServer keeps the User-Agent of the last request it served.
        Assert.Equal("updaterhasfhbrrj", server.UserAgent);
        Assert.Equal("Game Updater (sample update server)", config.UpdaterTitle);
        Assert.True(config.StartCheck);
        Assert.Equal(32, config.UpdaterVersion);
        Assert.Equal("http://updates.example/updtr1/game/", config.PatchPathx20_winter);
        Assert.Equal("Зимовий сервер x40", config.Desc_Server_4_uk);
        // An element absent from the config reads back as null.
        Assert.Null(config.Name_Server_4_uk);

        // The config names its own host; swapping it for the local server's URL lets the patch
        // path be fetched here.
        var updateInfo = DownloadUtills.GetUpdateInfo(config.PatchPathx20_winter.Replace("http://updates.example/", server.Url));
        Assert.Equal("patch", updateInfo.Folder.Name);
        Assert.Equal(new[] { "system", "Textures", "Maps" }, updateInfo.Folder.Folders.Select(f => f.Name));
        var file = updateInfo.Folder.Folders[0].Files.Single();
        Assert.Equal("game.cmd", file.Name);
        Assert.Equal(112, file.Size);
        Assert.Equal("cd957ca53096f11858f6145895ffdd68", file.Hash);
        Assert.True(file.QuickCheck);
      }
    }

    [Fact]
    public void ThrowsWhenTheServerAnswersAnErrorOrNothingAnswers()
    {
      using (var server = new SampleServer())
      {
        Assert.Throws<WebException>(() => DownloadUtills.GetUpdateInfo(server.Url + "missing/"));
      }
      // FreePort frees the port right away, so nothing listens there and the connection fails.
      Assert.Throws<WebException>(() => DownloadUtills.GetUpdateConfig("http://127.0.0.1:" + SampleServer.FreePort() + "/updtr1/"));
    }
  }
}
