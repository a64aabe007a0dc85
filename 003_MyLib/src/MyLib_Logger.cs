/*
 * A settable static hook that library code calls to report caught exceptions with a message.
 */
using System;

namespace MyLib
{
    public class MyLib_Logger
    {
        ///<summary>例外ログ出力先（呼び出し側で設定。nullなら出力しない）</summary>
        public static Action<Exception, string> ExceptLogger { get; set; } = null;
    }
}
