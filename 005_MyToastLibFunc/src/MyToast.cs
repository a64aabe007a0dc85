using Notifications.Wpf.Core;

namespace MyToastLib.Func
{
    /// <summary>
    /// Static helpers that raise in-app notifications through Notifications.Wpf.Core, one per call,
    /// with no state kept between calls.
    /// </summary>
    public class MyToast
    {
        /// <summary>
        /// 弹出通知框
        /// </summary>
        /// <param name="title">标题</param>
        /// <param name="body">内容</param>
        /// <param name="nType">类型</param>
        /// <param name="showtime">展示时间</param>
        /// <param name="clickAct">点击动作 不可执行异步方法</param>
        public static async Task Show(string title, string body, NotificationType nType, double showtime, Action? clickAct = null)
        {
            // Title and message are passed through unchanged; nType alone picks the look of the
            // box.
            NotificationContent content = new NotificationContent
            {
                Type = nType,
                Title = title,
                Message = body,
            };
            // A new manager is made on every call, so nothing is shared between notifications
            // shown by separate calls.
            var notificationManager = new NotificationManager();
            //点击动作可为空
            if (clickAct == null)
            {
                // Both branches pass the same arguments apart from onClick, and a null clickAct
                // reaches onClick as null either way.
                await notificationManager.ShowAsync(content: content, areaName: null,
                    expirationTime: TimeSpan.FromSeconds(showtime), onClick: null);
            }
            else
            {
                // clickAct is a plain Action, so an async lambda given here would run as async
                // void and its exceptions would not reach this Task.
                await notificationManager.ShowAsync(content: content, areaName: null,
                    expirationTime: TimeSpan.FromSeconds(showtime), onClick: clickAct);
            }

        }

        /// <summary>
        /// 弹出Info通知框
        /// </summary>
        /// <param name="title">标题</param>
        /// <param name="body">内容</param>
        /// <param name="showtime">显示时长 默认为2.0s</param>
        /// <param name="clickAct">点击动作 不可用异步方法</param>
        public static async Task ShowInfoAsync(string title, string body, double showtime = 2.0, Action? clickAct = null)
        {
            // showtime is in seconds, so the default 2.0 keeps the box up for two seconds.
            await Show(title, body, NotificationType.Information, showtime, clickAct);
        }
        /// <summary>
        /// 弹出Err通知框
        /// </summary>
        /// <param name="title">标题</param>
        /// <param name="body">内容</param>
        /// <param name="showtime">显示时长 默认为2.0s</param>
        /// <param name="clickAct">点击动作 不可用异步方法</param>
        public static async Task ShowErrAsync(string title, string body, double showtime = 2.0, Action? clickAct = null)
        {
            await Show(title, body, NotificationType.Error, showtime, clickAct);
        }
        /// <summary>
        /// 弹出Success通知框
        /// </summary>
        /// <param name="title">标题</param>
        /// <param name="body">内容</param>
        /// <param name="showtime">显示时长 默认为2.0s</param>
        /// <param name="clickAct">点击动作 不可用异步方法</param>
        public static async Task ShowSuccessAsync(string title, string body, double showtime = 2.0, Action? clickAct = null)
        {
            await Show(title, body, NotificationType.Success, showtime, clickAct);
        }
        /// <summary>
        /// 弹出Warning通知框
        /// </summary>
        /// <param name="title">标题</param>
        /// <param name="body">内容</param>
        /// <param name="showtime">显示时长 默认为2.0s</param>
        /// <param name="clickAct">点击动作 不可用异步方法</param>
        public static async Task ShowWarningAsync(string title, string body, double showtime = 2.0, Action? clickAct = null)
        {
            await Show(title, body, NotificationType.Warning, showtime, clickAct);
        }

    }
}
