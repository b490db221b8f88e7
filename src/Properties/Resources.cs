/*
 * Reads an embedded resource stream whole into a byte array; each get opens the resource again and
 * returns a fresh copy.
 */
using System.IO;

namespace Updater.Properties
{
  internal static class Resources
  {
    // The tray assembly that the build embeds into Updater.exe
    internal static byte[] Hardcodet_Wpf_TaskbarNotification
    {
      get
      {
        using (var stream = typeof(Resources).Assembly.GetManifestResourceStream("Hardcodet.Wpf.TaskbarNotification.dll"))
        using (var memory = new MemoryStream())
        {
          stream.CopyTo(memory);
          return memory.ToArray();
        }
      }
    }
  }
}
