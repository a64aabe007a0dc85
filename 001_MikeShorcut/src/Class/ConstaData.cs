/*
 * Holds the program name used as message box titles and the program's own folder, taken once from
 * AppContext.BaseDirectory.
 */
namespace MikeShorcut.Class
{
    internal class ConstaData
    {
        /// <summary>メッセージのタイトルに使うプログラム名</summary>
        public const string TitleName = "MikeShorcut";

        /// <summary>プログラム自身のフォルダ（setting.xml、キャッシュ、rate_override.tsvの置き場）</summary>
        public static readonly string ConfigDir = AppContext.BaseDirectory;
    }
}
