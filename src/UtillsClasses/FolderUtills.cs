using System.IO;
using Updater.Models;

namespace Updater.UtillsClasses
{
  public static class FolderUtills
  {
    // The root folder's own name is left out, as in FileModel.SavePath
    public static void CheckOrCreateFolders(FolderModel root, string savePath)
    {
      foreach (var folder in root.Folders)
      {
        var folderPath = Path.Combine(savePath, folder.Name);
        Directory.CreateDirectory(folderPath);
        CheckOrCreateFolders(folder, folderPath);
      }
    }
  }
}
