/*
 * Checks UpdateUtills and FolderUtills on the sample patch read straight from disk. The tests
 * confirm that the quick list is the flagged part of the full list and show how CheckFile treats
 * size, hash and the unpack flag. They also confirm that unzipping every listed file into an empty
 * folder makes every check pass.
 */
using System;
using System.IO;
using System.Linq;
using Ionic.Zip;
using Updater.DataContractModels;
using Updater.Models;
using Updater.UtillsClasses;
using Xunit;

namespace Updater.Tests
{
  public class UpdateRulesTests : IDisposable
  {
    private static readonly string PatchFolder = Path.Combine(SampleServer.Folder, "updtr1", "game");

    /// <summary>
    /// xUnit builds a new instance per test, so each test gets its own empty folder, which Dispose
    /// deletes with its contents.
    /// </summary>
    private readonly string _installFolder = Path.Combine(Path.GetTempPath(), "updater-tests-" + Guid.NewGuid());

    public UpdateRulesTests()
    {
      Directory.CreateDirectory(_installFolder);
    }

    public void Dispose()
    {
      Directory.Delete(_installFolder, true);
    }

    private static UpdateInfoModel ReadSample()
    {
      // A file URI ending in a slash lets WebClient read updateinfo.xml from the sample folder
      // without a server.
      return DownloadUtills.GetUpdateInfo(new Uri(PatchFolder + Path.DirectorySeparatorChar).AbsoluteUri);
    }

    [Fact]
    public void QuickListIsTheFlaggedPartOfTheFullList()
    {
      var updateInfo = ReadSample();
      var full = UpdateUtills.GetAllFileInfos(updateInfo.Folder, UpdateTypes.Full, updateInfo.Folder.Name)
        .Select(f => Path.Combine(f.Path, f.Name)).ToList();
      var quickFiles = UpdateUtills.GetAllFileInfos(updateInfo.Folder, UpdateTypes.Quick, updateInfo.Folder.Name);

      Assert.Equal(10, full.Count);
      Assert.Contains(Path.Combine("patch", "version.txt"), full);
      Assert.Equal(5, quickFiles.Count);
      Assert.All(quickFiles, f => Assert.True(f.QuickCheck));
      // Except yields nothing, so every quick path is also in the full list.
      Assert.Empty(quickFiles.Select(f => Path.Combine(f.Path, f.Name)).Except(full));

      var winterTextures = quickFiles.Single(f => f.Path.EndsWith("x20-winter"));
      Assert.Equal(Path.Combine("patch", "Textures", "x20-winter"), winterTextures.Path);
      // Path keeps the root name patch for finding the zip; SavePath drops it for the install
      // folder.
      Assert.Equal(Path.Combine("Textures", "x20-winter"), winterTextures.SavePath);
    }

    [Fact]
    public void CheckFileComparesSizeAlwaysAndHashUnderFullOrAfterUnpacking()
    {
      // MD5 of "abc"
      var file = new FileModel { Name = "a.txt", SavePath = "sub", Size = 3, Hash = "900150983cd24fb0d6963f7d28e17f72" };
      var filePath = Path.Combine(_installFolder, "sub", "a.txt");
      // No file yet, so the Exists check fails first.
      Assert.False(UpdateUtills.CheckFile(_installFolder, file, UpdateTypes.Quick, false));

      Directory.CreateDirectory(Path.GetDirectoryName(filePath));
      File.WriteAllText(filePath, "abcd");
      // Four bytes against Size 3: the size check fails before any hashing.
      Assert.False(UpdateUtills.CheckFile(_installFolder, file, UpdateTypes.Quick, false));

      File.WriteAllText(filePath, "abd");
      // Right size, wrong content: Quick before unpacking passes on size alone, while after
      // unpacking or under Full the hash mismatch fails it.
      Assert.True(UpdateUtills.CheckFile(_installFolder, file, UpdateTypes.Quick, false));
      Assert.False(UpdateUtills.CheckFile(_installFolder, file, UpdateTypes.Quick, true));
      Assert.False(UpdateUtills.CheckFile(_installFolder, file, UpdateTypes.Full, false));

      File.WriteAllText(filePath, "abc");
      Assert.True(UpdateUtills.CheckFile(_installFolder, file, UpdateTypes.Full, true));
    }

    [Fact]
    public void FullUpdateOfAnEmptyFolderLeavesEveryFileChecked()
    {
      var updateInfo = ReadSample();
      var files = UpdateUtills.GetAllFileInfos(updateInfo.Folder, UpdateTypes.Full, updateInfo.Folder.Name);
      Assert.All(files, f => Assert.False(UpdateUtills.CheckFile(_installFolder, f, UpdateTypes.Full, false)));

      FolderUtills.CheckOrCreateFolders(updateInfo.Folder, _installFolder);
      // The second call shows that existing folders are left in place without error.
      FolderUtills.CheckOrCreateFolders(updateInfo.Folder, _installFolder);
      Assert.True(Directory.Exists(Path.Combine(_installFolder, "Maps", "x20-winter")));
      Assert.False(Directory.Exists(Path.Combine(_installFolder, "patch")));

      foreach (var file in files)
      {
        // Each file's zip sits under its Path in the patch folder and is unpacked into its
        // SavePath under the install folder.
        using (var zipFile = ZipFile.Read(Path.Combine(PatchFolder, file.Path, file.Name + ".zip")))
        {
          foreach (var zipEntry in zipFile)
          {
            zipEntry.Extract(Path.Combine(_installFolder, file.SavePath), ExtractExistingFileAction.OverwriteSilently);
          }
        }
      }
      Assert.All(files, f => Assert.True(UpdateUtills.CheckFile(_installFolder, f, UpdateTypes.Full, true)));
    }
  }
}
