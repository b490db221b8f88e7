using System.Xml.Serialization;

namespace Updater.Models
{
  public class FileModel
  {
    public string Name { get; set; }

    // The file's folder under the patch URL, the root folder's name first
    [XmlIgnore]
    public string Path { get; set; }

    // The same folder under the install folder
    [XmlIgnore]
    public string SavePath { get; set; }

    public long Size { get; set; }

    // MD5 of the unzipped file, lowercase hex
    public string Hash { get; set; }

    // The file is checked by the quick check too
    public bool QuickCheck { get; set; }
  }
}
