using ClosedXML.Excel;
using MyLib.Func;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MyExcelLib.Func
{
    public class ExcelFunc
    {



        /// <summary>
        /// Converts a column name such as "A", "Z" or "AA" to its 1-based number: "A"=1, "Z"=26,
        /// "AA"=27, "AB"=28. The input is expected in upper case; zeroStart shifts the result to
        /// 0-based.
        /// </summary>
        public static int ConvertInt(string alphabet, bool zeroStart = false)
        {
            var arr = alphabet.Reverse().ToArray();
            int ret = 0;
            for (int iArr = 0, arrLen = arr.Length; iArr < arrLen; iArr++)
            {
                // Letters are read from the last one, so each place weighs a power of 26: for
                // "AB", B gives 2*1 and A gives 1*26, for 28.
                ret += (arr[iArr] - 'A' + 1) * (int)Math.Pow(26, iArr);
            }
            if (zeroStart)
            {
                ret--;
            }
            return ret;
        }


        /// <summary>
        /// Inverse of ConvertInt: 1 gives "A", 26 gives "Z", 27 gives "AA". An index of 0 or less
        /// returns an empty string.
        /// </summary>
        public static string ConvertAlphabet(int index)
        {
            var ret = new List<char>();

            var num = index;
            while (num != 0)
            {
                num = Math.DivRem(num, 26, out var remainder);
                // A remainder of 0 stands for "Z". For 26, DivRem gives 1 remainder 0, which would
                // leave 1 and emit a stray "A". Reading it as 26 and taking that 26 back from the
                // quotient leaves 0, so the result is "Z".
                if (remainder == 0) { remainder = 26; num--; }
                ret.Insert(0, (char)('A' + remainder - 1));
            }
            return new string(ret.ToArray());
        }

        /// <summary>
        /// startCellの行[start列目,end列目]の順
        /// endCellの行[start列目,end列目]の順
        /// </summary>
        public static (int startRow, int endRow, int startCol, int endCol) CellStrToRowCol(string startCellStr, string endCellStr)
        {
            // The row is the digits of the cell text and the column is what is left. For "B12",
            // the row is 12 and the column is B=2.
            var startNum = MyString.GetOnlyNum(startCellStr);
            var startAlph = startCellStr.Replace(startNum.ToString(), "");
            var startColVal = ConvertInt(startAlph);

            var endNum = MyString.GetOnlyNum(endCellStr);
            var endAlph = endCellStr.Replace(endNum.ToString(), "");
            var endColVal = ConvertInt(endAlph);
            return (startNum, endNum, startColVal, endColVal);
        }
    }


}
