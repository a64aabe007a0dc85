/*
 * Static helpers that cut strings around a key, split, keep only digits, parse delimited text and
 * double quotes. GetMiddleFromBegin chains GetFirstKeyToLast and GetFirstToFirstKey. Every cutting
 * helper returns null when its key is absent.
 */
using System.Collections.Generic;

namespace MyLib.Func
{
    public class MyString
    {
        ///<summary>最初のキー以降の文字列取得(キー・大文字小文字対象)</summary>
        public static string GetFirstKeyToLast(string src, string key)
        {
            var dealIdx = src.IndexOf(key);

            if (dealIdx == -1) return null;

            // Skips past the key, so "k=v" with "=" gives "v"; a key at the very end gives "", not
            // null.
            dealIdx += key.Length;

            var length = src.Length - dealIdx;

            var str = src.Substring(dealIdx, length);

            return str;
        }


        ///<summary>最後のキーまでの文字列取得(キー・大文字小文字対象)</summary>
        public static string GetFirstToLastKey(string str, string key)
        {
            var lastIdx = str.LastIndexOf(key);
            if (lastIdx == -1) return null;
            return str.Substring(0, lastIdx);
        }

        public static string GetFirstToFirstKey(string str, string key)
        {
            var lastIdx = str.IndexOf(key);
            if (lastIdx == -1) return null;
            return str.Substring(0, lastIdx);
        }


        ///<summary>最後のキー以降の文字列取得(キー・大文字小文字対象)</summary>
        public static string GetLastKeyToLast(string str, string key)
        {
            // Null when the key is absent.
            var lastIdx = str.LastIndexOf(key);
            if (lastIdx == -1) return null;
            var idx = lastIdx + key.Length;
            var length = str.Length - idx;

            // Unlike GetFirstKeyToLast, nothing after the key gives null: "a=" with "=" returns
            // null.
            if (length <= 0) return null;
            return str.Substring(idx, length);
        }

        public static string GetMiddleFromBegin(string str, string startKey, string endKey)
        {
            var beginToLast = GetFirstKeyToLast(str, startKey);
            if (beginToLast == null) return null;

            // The end key is searched only after the start key: "<b>x</b>" with "<b>" and "</"
            // gives "x"; a missing end key gives null.
            var firstToToFirstKey = GetFirstToFirstKey(beginToLast, endKey);

            return firstToToFirstKey;
        }



        ///<summary>指定された文字列で分割し、リストで返却する。</summary>
        ///<param name="src">文字列</param>
        ///<param name="splitStr">分割文字列</param>
        ///<returns>リスト</returns>
        public static List<string> Split(string src, string splitStr)
        {
            // Empty entries are kept: "a,,b" split on "," gives "a", "", "b".
            var arrays = src.Split(new string[] { splitStr }, System.StringSplitOptions.None);
            var li = new List<string>();
            li.AddRange(arrays);

            return li;
        }


        public static int GetOnlyNum(string Str)
        {
            System.Text.RegularExpressions.Regex rep = new System.Text.RegularExpressions.Regex(@"[^0-9]");
            // Every non-digit is removed, so "a1-b2" gives 12 and the minus sign is lost. No
            // digits gives -1, and more digits than int holds makes int.Parse throw.
            Str = rep.Replace(Str, "");
            if (Str == "") return -1;
            return int.Parse(Str);
        }



        ///<summary>
        ///文字列リストのパース
        ///</summary>
        public static List<List<string>> ParseString(string str, string delimiter = ",")
        {
            var rows = new List<List<string>>();

            using (var rea = new System.IO.StringReader(str))
            using (var par = new Microsoft.VisualBasic.FileIO.TextFieldParser(rea))
            {
                par.TextFieldType = Microsoft.VisualBasic.FileIO.FieldType.Delimited;
                par.SetDelimiters(delimiter);

                // Quoted fields may contain the delimiter; each record becomes one inner list.
                par.HasFieldsEnclosedInQuotes = true;
                while (!par.EndOfData)
                {
                    var fileds = par.ReadFields();
                    if (fileds != null) rows.Add(new List<string>(fileds));
                }
            }

            return rows;
        }


        ///<summary>末尾から文字数指定しての文字削除</summary>
        public static string DelEnd(string str, int len)
        {
            // len must be between 0 and the string length, otherwise Remove throws.
            str = str.Remove(str.Length - len);

            return str;
        }


        /// <summary>SQLインジェクション対応用</summary>
        public static string SqlDataEscape(string data)
        {
            // Only single quotes are doubled: it's becomes it''s.
            return data.Replace("'", "''");
        }
    }
}
