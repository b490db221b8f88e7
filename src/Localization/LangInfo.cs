/*
 * Process-wide current language that LocString reads each time a text is fetched.
 */
namespace Updater.Localization
{
  public static class LangInfo
  {
    public static Languages Lang { get; set; }
  }
}
