// Stand-in for the tray library Hardcodet.Wpf.TaskbarNotification, which no registry serves.
// The tray icon itself is H.NotifyIcon.Wpf's TaskbarIcon (same XAML namespace); this assembly
// adds only what MainWindow's C# still asks of the old library, handed on to H.NotifyIcon.
using H.NotifyIcon;
using H.NotifyIcon.Core;

namespace Hardcodet.Wpf.TaskbarNotification
{
  public enum BalloonIcon
  {
    None,
    Info,
    Warning,
    Error
  }

  public static class TaskbarIconExtensions
  {
    public static void ShowBalloonTip(this TaskbarIcon taskbarIcon, string title, string message, BalloonIcon symbol)
    {
      taskbarIcon.ShowNotification(title, message, (NotificationIcon)symbol);
    }
  }
}
