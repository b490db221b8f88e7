/*
 * Each value's number is the index of its text in LocString's array.
 */
namespace Updater.Localization
{
  public enum Languages
  {
    Rus = 0,
    Eng = 1,
    Ua = 2,
    Es = 3
  }
}
