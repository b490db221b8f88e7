namespace Updater.Localization
{
  public class LocString
  {
    private readonly string[] _texts;

    public LocString(string rus, string eng, string ua, string es)
    {
      _texts = new[] { rus, eng, ua, es };
    }

    // A text given as null falls back to the English one
    public string GetLocStr => _texts[(int)LangInfo.Lang] ?? _texts[(int)Languages.Eng];
  }
}
