/*
 * Parses argument strings of the form key=value and answers lookups on them. The constructor
 * stores the raw list and, for Equal_List, splits each entry once into _AnaArgs. CheckNeccessArg
 * and GetVal then read only that parsed list, matching keys without regard to case.
 */
using MyLib.Func;
using System.Collections.Generic;
using System.Linq;

namespace MyLib.Class
{
    public enum ArgTypeEnum
    {
        Equal_List
    }
    public class MyArgMaster
    {
        public List<string> Args { get; private set; }

        /// <summary>
        /// Parsed (key, value) pairs in argument order; duplicates are kept, and lookups use the
        /// first one.
        /// </summary>
        private List<(string, string)> _AnaArgs = new List<(string, string)>();

        public MyArgMaster(List<string> args, ArgTypeEnum argType)
        {
            Args = args;

            if (argType == ArgTypeEnum.Equal_List) AnaEqualArg();
        }


        private void AnaEqualArg()
        {
            foreach (var arg in Args)
            {
                if (arg.Contains("=") == false) continue;

                // Splits at the first '=': "a=b=c" gives key "a" and value "b=c", while "=x" or
                // "k=" is dropped by the next check.
                var key = MyLib.Func.MyString.GetFirstToFirstKey(arg, "=");
                var val = MyLib.Func.MyString.GetFirstKeyToLast(arg, "=");
                if (string.IsNullOrEmpty(key) == true || string.IsNullOrEmpty(val) == true) continue;

                _AnaArgs.Add((key, val));
            }
        }


        /// <summary>
        /// Returns each required key that has no parsed value, each followed by CRLF, or "" when
        /// all are present.
        /// </summary>
        public string CheckNeccessArg(List<string> neccessKeys)
        {
            var res = "";

            foreach (var item in neccessKeys)
            {
                if (_AnaArgs.Any(x => x.Item1.ToUpper() == item.ToUpper() && string.IsNullOrEmpty(x.Item2) == false)) continue;

                res += item + "\r\n";
            }


            return res;
        }


        public string CheckNeccessArg(List<(string, string)> neccessKeys)
        {
            var res = "";

            foreach (var item in neccessKeys)
            {
                if (_AnaArgs.Any(x => (x.Item1.ToUpper() == item.Item1.ToUpper() && string.IsNullOrEmpty(x.Item2) == false))) continue;

                // Each missing entry is written as key, full-width colon, description.
                res += item.Item1 + "：" + item.Item2 + "\r\n";
            }


            return res;
        }


        public string GetVal(string Key)
        {
            if (_AnaArgs.Any(x => x.Item1.ToUpper() == Key.ToUpper()) == false) return "";

            return _AnaArgs.First(x => x.Item1.ToUpper() == Key.ToUpper()).Item2;
        }

    }
}
