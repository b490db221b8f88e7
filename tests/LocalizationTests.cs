/*
 * Checks that LocString picks its text by the language set in LangInfo at read time and falls back
 * to English for a null text.
 */
using Updater.Localization;
using Xunit;

namespace Updater.Tests
{
  public class LocalizationTests
  {
    [Fact]
    public void LocStringReadsTheLanguageCurrentWhenItIsRead()
    {
      var text = new LocString("ru", "en", "ua", "es");
      LangInfo.Lang = Languages.Ua;
      Assert.Equal("ua", text.GetLocStr);
      LangInfo.Lang = Languages.Rus;
      Assert.Equal("ru", text.GetLocStr);
      LangInfo.Lang = Languages.Es;
      Assert.Equal("es", text.GetLocStr);
    }

    [Fact]
    public void TextGivenAsNullFallsBackToEnglish()
    {
      LangInfo.Lang = Languages.Es;
      // The Spanish slot is null, so the English text comes back.
      Assert.Equal("en", new LocString("ru", "en", "ua", null).GetLocStr);
    }
  }
}
