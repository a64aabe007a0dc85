/*
 * Pops up a Windows toast showing the title and body as text lines, using the short display
 * duration.
 */
using Microsoft.Toolkit.Uwp.Notifications;

namespace MyToastLib.Func
{
    public class MyWinToast
    {
        public static void ShowInfo(string title, string body)
        {
            // The title is added first, so it appears above the body.
            new ToastContentBuilder()
                .AddText(title)
                .AddText(body)
                .SetToastDuration(ToastDuration.Short)
                .Show();
        }
    }
}
