/*
 * Reads and writes whole text files in an encoding chosen by name. The static constructor
 * registers the code-pages provider first, so names such as shift_jis resolve on .NET Core.
 */
using System.IO;
using System.Text;

namespace MyLib.Func
{
    public class MyFileIO
    {
        static MyFileIO()
        {
            // shift_jis などのコードページを使えるようにする
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        ///<summary>ファイル全体を指定エンコードで読込</summary>
        public static string InputFile(string path, string encodingName)
        {
            return File.ReadAllText(path, Encoding.GetEncoding(encodingName));
        }

        ///<summary>ファイルへ指定エンコードで出力（isOverWrite=trueで全体を書き直し、falseで追記）</summary>
        public static void OutputFile(string path, string text, bool isOverWrite, string encodingName)
        {
            // An unknown encoding name throws from GetEncoding before any file is touched.
            var enc = Encoding.GetEncoding(encodingName);
            if (isOverWrite) File.WriteAllText(path, text, enc);
            else File.AppendAllText(path, text, enc);
        }
    }
}
