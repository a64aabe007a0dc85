/*
 * Saves and loads objects as XML with XmlSerializer, to files or strings. Files are written and
 * read as UTF-8 without a BOM. Failures inside the try blocks go to MyLib_Logger.ExceptLogger when
 * it is set and are reported as false or null instead of thrown.
 */
using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace MyLib.Func
{
    public class MyXml
    {
        /// <summary>xml保存</summary>
        public static bool SerializeToFile<T>(T objClass, string strFilePath, bool overWrite = false)
        {
            //フォルダがなかったら作る
            //Xml保存するときよくフォルダないことあるのでここで確認しておく

            var di = Path.GetDirectoryName(strFilePath);
            // A bare file name has no directory part, so nothing is created. Creation and the
            // delete below sit outside the try, so their exceptions reach the caller.
            if (!string.IsNullOrEmpty(di) && !Directory.Exists(di))
            {
                Directory.CreateDirectory(di);
            }


            // The writer below replaces the file anyway, and a missing file is no error for
            // Delete.
            if (overWrite) System.IO.File.Delete(strFilePath);

            try
            {
                var serializer = new XmlSerializer(typeof(T));

                using (var sw = new StreamWriter(strFilePath, false, new UTF8Encoding(false)))
                {
                    serializer.Serialize(sw, objClass);  //シリアル化し、XMLファイルに保存する
                }

                return true;
            }
            catch (Exception ex)
            {
                MyLib_Logger.ExceptLogger?.Invoke(ex, "xml シリアライズで例外");

                return false;
            }
        }

        //クラスをXML文字列にシリアライズ
        public static string Serialize<T>(T objClass)
        {
            try
            {
                // StringWriter reports UTF-16, so the XML declaration in the result names utf-16.
                var sw = new StringWriter();

                //XmlSerializerオブジェクトを作成
                var serializer = new XmlSerializer(typeof(T));
                //シリアル化し、XMLファイルに保存する
                serializer.Serialize(sw, objClass);

                return sw.ToString();
            }
            catch (Exception ex)
            {
                MyLib_Logger.ExceptLogger?.Invoke(ex, "xml シリアライズで例外");

                return null;
            }
        }

        //XML文字列からオブジェクトにデシリアライズ
        public static bool DeserializeFromFile<T>(ref T objClass, string filePath)
        {
            if (!File.Exists(filePath)) return false;

            try
            {
                var result = default(T);


                //XmlSerializerオブジェクトを作成
                var serializer = new XmlSerializer(typeof(T));

                using (var sr = new StreamReader(filePath, new UTF8Encoding(false)))
                {
                    result = (T)serializer.Deserialize(sr);
                }

                // objClass is assigned only after a full read, so on failure the caller's object
                // is left as it was.
                objClass = result;

                return true;
            }
            catch (Exception ex)
            {
                MyLib_Logger.ExceptLogger?.Invoke(ex, "xml デシリアライズで例外");

                return false;
            }
        }

        /// <summary>
        /// Follows the same contract as DeserializeFromFile but reads from a string; a null xmlStr
        /// ends in the catch.
        /// </summary>
        public static bool DeserializeFromXmlStr<T>(ref T objClass, string xmlStr)
        {
            try
            {
                var result = default(T);

                //XmlSerializerオブジェクトを作成
                var serializer = new XmlSerializer(typeof(T));

                using (var sr = new StringReader(xmlStr))
                {
                    result = (T)serializer.Deserialize(sr);
                }

                objClass = result;

                return true;
            }
            catch (Exception ex)
            {
                MyLib_Logger.ExceptLogger?.Invoke(ex, "xml デシリアライズで例外");

                return false;
            }
        }

    }
}
