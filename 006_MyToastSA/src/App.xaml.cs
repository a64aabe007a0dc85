/*
 * Reads key=value command-line arguments into a message record and optionally echoes them in a
 * message box. It exits early on too few arguments or no type. Otherwise it shows the toast window
 * modally and shuts down once that window closes.
 */
using Notifications.Wpf.Core;
using System.Windows;

namespace MyToastSA
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // At least three arguments are needed before any parsing. With fewer, the app shuts
            // down, and the return skips the rest of startup.
            if (e.Args.Length < 3)
            {
                Application.Current.Shutdown();
                return;
            }

            //TypeStr=INFO, Title=Connection, Body=Run Server!, ShowTime=5

            MsgDataClass Data = new MsgDataClass();

            // Every argument is tested against all five keys, so the order of arguments doesn't
            // matter, and a later argument with the same key overwrites an earlier one.
            foreach (string arg in e.Args)
            {
                GetVal(ref Data.TypeStr, arg, nameof(Data.TypeStr));
                GetVal(ref Data.Title, arg, nameof(Data.Title));
                GetVal(ref Data.Body, arg, nameof(Data.Body));
                // The key is the literal ShowTime, so arguments are written as ShowTime=5 and not
                // as ShowTimeStr=5.
                GetVal(ref Data.ShowTimeStr, arg, "ShowTime");
                GetVal(ref Data.ShowLog, arg, nameof(Data.ShowLog));
            }

            if (string.IsNullOrEmpty(Data.TypeStr))
            {
                Application.Current.Shutdown();
                return;
            }

            if (!string.IsNullOrEmpty(Data.ShowLog))
                MessageBox.Show("TypeStr=" + Data.TypeStr + "\r\n" +
                    "Title=" + Data.Title + "\r\n" +
                    "Body=" + Data.Body + "\r\n" +
                    "ShowTime=" + Data.ShowTimeStr);

            MainWindow window = new MainWindow();
            window.SetData(Data);
            window.ShowDialog();

            Application.Current.Shutdown();
        }

        /// <summary>
        /// Assigns only when src contains key followed by '=' and the helper returns non-null.
        /// Otherwise val keeps its prior value, which is why the fields start as empty strings.
        /// </summary>
        internal static void GetVal(ref string val, string src, string key)
        {
            if (src.Contains(key + "="))
            {
                string NV = MyLib.Func.MyString.GetFirstKeyToLast(src, key + "=");
                if (NV != null)
                    val = NV;
            }
        }
    }

    public class MsgDataClass
    {
        public string TypeStr = "";
        public string Title = "";
        public string Body = "";
        public string ShowTimeStr = "";
        public string ShowLog = "";
    }
}
