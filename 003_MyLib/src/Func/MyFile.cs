/*
 * Gives a file's local last write time, or null when the file is absent, instead of the
 * placeholder date File.GetLastWriteTime returns.
 */
using System;
using System.IO;

namespace MyLib.Func
{
    public class MyFile
    {
        ///<summary>最終更新日時取得（ファイルがなければnull）</summary>
        public static DateTime? GetLastWriteTime(string path)
        {
            if (!File.Exists(path)) return null;

            return File.GetLastWriteTime(path);
        }
    }
}
