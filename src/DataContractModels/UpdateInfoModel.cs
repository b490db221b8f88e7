/*
 * Deserialized from updateinfo.xml; holds the root of the patch's folder tree.
 */
using Updater.Models;

namespace Updater.DataContractModels
{
  public class UpdateInfoModel
  {
    public FolderModel Folder { get; set; }
  }
}
