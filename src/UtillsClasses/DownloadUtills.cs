/*
 * Fetches updateconfig.xml or updateinfo.xml from a server folder link and deserializes it; both
 * go through Get, which reads the whole body before parsing.
 */
using System.IO;
using System.Net;
using System.Xml.Serialization;
using Updater.DataContractModels;

namespace Updater.UtillsClasses
{
  public static class DownloadUtills
  {
    public static UpdateConfig GetUpdateConfig(string link)
    {
      return Get<UpdateConfig>(Path.Combine(link, "updateconfig.xml"));
    }

    public static UpdateInfoModel GetUpdateInfo(string url)
    {
      return Get<UpdateInfoModel>(Path.Combine(url, "updateinfo.xml"));
    }

    private static T Get<T>(string url)
    {
      using (var client = new WebClient())
      {
        client.Headers[HttpRequestHeader.UserAgent] = "updaterhasfhbrrj";
        // DownloadData throws WebException on an error status or a failed connection, as the tests
        // check.
        using (var stream = new MemoryStream(client.DownloadData(url)))
        {
          return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
        }
      }
    }
  }
}
