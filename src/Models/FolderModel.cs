/*
 * A patch-tree folder for XML serialization; subfolders nest as Folder elements and files as File
 * elements.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Updater.Models
{
  public class FolderModel
  {
    public string Name { get; set; }

    [XmlArrayItem("Folder")]
    public List<FolderModel> Folders { get; set; } = new List<FolderModel>();

    [XmlArrayItem("File")]
    public List<FileModel> Files { get; set; } = new List<FileModel>();
  }
}
