// Stand-in for the Notifications.Wpf.Core package, which NuGet does not serve here.
// It holds only the members MyToastLib and MyToastSA call: one small topmost window a toast,
// at the bottom right of the work area, closed by a click (after onClick) or when it expires.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace Notifications.Wpf.Core
{
    public enum NotificationType
    {
        Information,
        Success,
        Warning,
        Error
    }

    public class NotificationContent
    {
        public string? Title { get; set; }
        public string? Message { get; set; }
        public NotificationType Type { get; set; }
    }

    public class NotificationManager
    {
        /// <summary>Shows the toast; the Task ends when it has closed. areaName is not used here.</summary>
        public Task ShowAsync(NotificationContent content, string? areaName = null, TimeSpan? expirationTime = null, Action? onClick = null)
        {
            var closed = new TaskCompletionSource();
            var panel = new StackPanel { Margin = new Thickness(12) };
            panel.Children.Add(new TextBlock { Text = content.Title, FontWeight = FontWeights.Bold, Foreground = Brushes.White });
            panel.Children.Add(new TextBlock { Text = content.Message, Foreground = Brushes.White, TextWrapping = TextWrapping.Wrap });
            var window = new Window
            {
                WindowStyle = WindowStyle.None,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false,
                Topmost = true,
                Width = 320,
                SizeToContent = SizeToContent.Height,
                Background = content.Type switch
                {
                    NotificationType.Success => Brushes.SeaGreen,
                    NotificationType.Warning => Brushes.DarkOrange,
                    NotificationType.Error => Brushes.Firebrick,
                    _ => Brushes.SteelBlue
                },
                Content = panel
            };
            window.Loaded += (s, e) =>
            {
                var area = SystemParameters.WorkArea;
                window.Left = area.Right - window.ActualWidth - 8;
                window.Top = area.Bottom - window.ActualHeight - 8;
            };
            window.MouseLeftButtonUp += (s, e) =>
            {
                onClick?.Invoke();
                window.Close();
            };
            if (expirationTime != null)
            {
                var timer = new DispatcherTimer { Interval = expirationTime.Value };
                timer.Tick += (s, e) => window.Close();
                window.Closed += (s, e) => timer.Stop();
                timer.Start();
            }
            window.Closed += (s, e) => closed.TrySetResult();
            window.Show();
            return closed.Task;
        }
    }
}
