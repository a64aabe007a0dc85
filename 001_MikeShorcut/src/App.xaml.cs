/*
 * Runs the base startup handling and then opens the settings window, the only window created at
 * startup.
 */
using System.Windows;
using MikeShorcut.View;

namespace MikeShorcut
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // 設定画面がメインウィンドウ。閉じるとプログラム終了
            new MainWindow().Show();
        }
    }
}
