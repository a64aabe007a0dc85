/*
 * Shows one desktop notification whose kind, text and duration come from the record the startup
 * code passes in, then closes its window. SetData must be called before the window is shown,
 * because the Loaded handler reads the record then. Closing the window ends ShowDialog, and with
 * it the app. MyToast maps four kinds to NotificationType and sends them all through one private
 * Show.
 */
using Notifications.Wpf.Core;
using System;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace MyToastSA
{
    /// <summary>
    /// MainWindow.xaml 的互動邏輯
    /// </summary>
    public partial class MainWindow : Window
    {
        MsgDataClass? _MsgData = null;

        public MainWindow()
        {
            InitializeComponent();
            Loaded += MainWindow_Loaded;
        }

        public void SetData(MsgDataClass data)
        {
            _MsgData = data;
        }

        private async void MainWindow_Loaded(object? sender, EventArgs e)
        {
            if (_MsgData is null)
                return;

            string type = _MsgData.TypeStr.ToUpper();
            // ShowTime is taken as seconds, so "5" gives a five-second expiration. It is read with a
            // dot as in "2.5" whatever the culture; a missing or unreadable value gives MyToast's
            // 2.0 seconds.
            if (!double.TryParse(_MsgData.ShowTimeStr, NumberStyles.Float, CultureInfo.InvariantCulture, out double showtime))
                showtime = 2.0;

            // Types are matched by substring on the uppercased value, in this order. So info,
            // Error, WARNING and success all match, and a value such as info-err takes the INFO
            // branch because INFO is tested first.
            if (type.Contains("INFO"))
            {
                await MyToast.ShowInfo(_MsgData.Title, _MsgData.Body, showtime);
                if (!string.IsNullOrEmpty(_MsgData.ShowLog))
                    MessageBox.Show("SHOW INFO");
            }
            else if (type.Contains("ERR"))
            {
                await MyToast.ShowErr(_MsgData.Title, _MsgData.Body, showtime);
                if (!string.IsNullOrEmpty(_MsgData.ShowLog))
                    MessageBox.Show("SHOW ERR");
            }
            else if (type.Contains("WARN"))
            {
                await MyToast.ShowWarning(_MsgData.Title, _MsgData.Body, showtime);
                if (!string.IsNullOrEmpty(_MsgData.ShowLog))
                    MessageBox.Show("SHOW WARN");
            }
            else if (type.Contains("SUC"))
            {
                await MyToast.ShowSuccess(_MsgData.Title, _MsgData.Body, showtime);
                if (!string.IsNullOrEmpty(_MsgData.ShowLog))
                    MessageBox.Show("SHOW SUC");
            }
            else
            {
                // An unrecognised type shows no toast, only the optional log box, before the
                // window closes.
                if (!string.IsNullOrEmpty(_MsgData.ShowLog))
                    MessageBox.Show("NOT SHOW");
            }

            // This runs after the awaited toast call. Closing the dialog lets Application_Startup
            // go on to Shutdown.
            Close();
        }
    }

    public class MyToast
    {
        /// <summary>
        /// Each call builds new content and a new NotificationManager. The onClick handler is
        /// passed only when one is given, and showtime becomes the expiration in seconds.
        /// </summary>
        private static async Task Show(string title, string body, NotificationType nType, double showtime, Action? clickAct = null)
        {
            var content = new NotificationContent
            {
                Type = nType,
                Title = title,
                Message = body
            };

            var manager = new NotificationManager();

            if (clickAct is null)
                await manager.ShowAsync(content, expirationTime: TimeSpan.FromSeconds(showtime));
            else
                await manager.ShowAsync(content, expirationTime: TimeSpan.FromSeconds(showtime), onClick: clickAct);
        }

        /// <summary>
        /// The four public wrappers differ only in the NotificationType they pass. Each defaults to
        /// 2.0 seconds with no click action.
        /// </summary>
        public static async Task ShowInfo(string title, string body, double showtime = 2.0, Action? clickAct = null)
        {
            await Show(title, body, NotificationType.Information, showtime, clickAct);
        }

        public static async Task ShowErr(string title, string body, double showtime = 2.0, Action? clickAct = null)
        {
            await Show(title, body, NotificationType.Error, showtime, clickAct);
        }

        public static async Task ShowSuccess(string title, string body, double showtime = 2.0, Action? clickAct = null)
        {
            await Show(title, body, NotificationType.Success, showtime, clickAct);
        }

        public static async Task ShowWarning(string title, string body, double showtime = 2.0, Action? clickAct = null)
        {
            await Show(title, body, NotificationType.Warning, showtime, clickAct);
        }
    }
}
