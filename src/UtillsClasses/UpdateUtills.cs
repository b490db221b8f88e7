/*
 * Flattens the patch folder tree into a list of files and checks each installed file against its
 * listed size and MD5. GetAllFileInfos fills each file's Path and SavePath, which CheckFile then
 * uses to find the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using Updater.Models;

namespace Updater.UtillsClasses
{
  public static class UpdateUtills
  {
    public static List<FileModel> GetAllFileInfos(FolderModel folder, UpdateTypes type, string rootName)
    {
      var files = new List<FileModel>();
      AddFileInfos(folder, type, rootName, string.Empty, files);
      return files;
    }

    /// <summary>
    /// Writes into the tree's own FileModel objects, so a later call overwrites the earlier values.
    /// </summary>
    private static void AddFileInfos(FolderModel folder, UpdateTypes type, string rootName, string savePath, List<FileModel> files)
    {
      foreach (var file in folder.Files)
      {
        if (type == UpdateTypes.Quick && !file.QuickCheck) continue;
        // E.g. a file in Textures/x20-winter under root patch gets Path patch\Textures\x20-winter
        // and SavePath Textures\x20-winter; a root file gets Path patch and an empty SavePath.
        file.Path = Path.Combine(rootName, savePath);
        file.SavePath = savePath;
        files.Add(file);
      }
      foreach (var child in folder.Folders)
      {
        AddFileInfos(child, type, rootName, Path.Combine(savePath, child.Name), files);
      }
    }

    public static bool CheckFile(string rootPath, FileModel file, UpdateTypes type, bool afterUnpack)
    {
      var fileInfo = new FileInfo(Path.Combine(rootPath, file.SavePath, file.Name));
      if (!fileInfo.Exists || fileInfo.Length != file.Size) return false;
      // After unpacking, or under Full, the hash is compared too.
      if (type == UpdateTypes.Quick && !afterUnpack) return true;
      return string.Equals(GetHash(fileInfo.FullName), file.Hash, StringComparison.OrdinalIgnoreCase);
    }

    private static string GetHash(string filePath)
    {
      using (var md5 = MD5.Create())
      using (var stream = File.OpenRead(filePath))
      {
        // BitConverter gives uppercase hex joined by dashes; the dashes go here and CheckFile
        // ignores case.
        return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", string.Empty);
      }
    }
  }
}
