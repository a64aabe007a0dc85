/*
 * Tests whether a string parses as bool, int, short, double or DateTime, and discards the parsed
 * value. The numeric and date checks follow the current culture's formats.
 */
namespace MyLib.Func
{
    public class MyTypeJudge
    {

        ///<summary>bool型かを文字列で判定</summary>
        public static bool IsBool(string src)
        {
            bool tem = false;

            // Accepts only "true" or "false" in any case, with surrounding white space allowed;
            // "1" and "yes" fail.
            return bool.TryParse(src, out tem);
        }


        ///<summary>int型かを文字列で判定</summary>
        public static bool IsInt(string src)
        {
            int tem = 0;

            // Values outside the int range fail, and so do thousands separators and decimals.
            return int.TryParse(src, out tem);
        }


        ///<summary>short型かを文字列で判定</summary>
        public static bool IsShort(string src)
        {
            short tem = 0;

            return short.TryParse(src, out tem);
        }


        ///<summary>double型かを文字列で判定</summary>
        public static bool IsDouble(string src)
        {
            double tem = 0;

            return double.TryParse(src, out tem);
        }


        ///<summary>DateTime型かを文字列で判定</summary>
        ///<param name="src">日付文字</param>
        ///<param name="format">フォーマット。nullならstring.ToDateTimeで判断</param>
        public static bool IsDateTime(string src, string format = null)
        {
            var dt = System.DateTime.Now;

            if (format == null)
            {
                return System.DateTime.TryParse(src, out dt);
            }

            ///IFormatProviderがnullなら現在のカルチャ
            ///   for Culture - If this parameter is null, the formatting convention of the string is determined by the current culture.
            ///https://webcache.googleusercontent.com/search?q=cache:https%3A%2F%2Flearn.microsoft.com%2Fen-us%2Fdotnet%2Fapi%2Fsystem.datetime.parseexact
            try
            {
                // src must match format exactly; a null src throws, which is caught here and gives
                // false.
                dt = System.DateTime.ParseExact(src, format, null);

                return true;
            }
            catch
            {

                return false;
            }
        }


    }
}
