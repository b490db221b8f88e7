namespace Updater
{
  public partial class App
  {
  }
}
