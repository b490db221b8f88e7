/*
 * Quick lists only QuickCheck files and checks size alone before unpacking; Full lists all files.
 */
namespace Updater.UtillsClasses
{
  public enum UpdateTypes
  {
    Quick,
    Full
  }
}
