/*
 * Writes and reads objects as XML with DataContractSerializer instead of XmlSerializer. Both
 * methods pass exceptions to MyLib_Logger.ExceptLogger when it is set and return false.
 */
using System;
using System.Runtime.Serialization;
using System.Xml;


namespace MyLib.Func
{
    public class MyXml2
    {
        /// <summary>xml保存</summary>
        public static bool WriteObjToXML<T>(T objClass, string strFilePath, bool overWrite = false)
        {
            try
            {
                // Delete does not throw for a missing file; a missing directory ends in the catch.
                if (overWrite) System.IO.File.Delete(strFilePath);

                var dcs = new DataContractSerializer(typeof(T));

                var setting = new XmlWriterSettings();
                setting.Encoding = new System.Text.UTF8Encoding(false);

                // Output is UTF-8 without a BOM; XmlWriter.Create replaces an existing file.
                using (var xw = XmlWriter.Create(strFilePath, setting))
                {
                    dcs.WriteObject(xw, objClass);
                }

                return true;
            }
            catch (Exception ex)
            {
                MyLib_Logger.ExceptLogger?.Invoke(ex, "xml シリアライズで例外");

                return false;
            }
        }


        //XML文字列からオブジェクトにデシリアライズ
        public static bool ReadObjFromXML<T>(ref T objClass, string filePath)
        {
            if (!System.IO.File.Exists(filePath)) return false;

            try
            {
                //XmlSerializerオブジェクトを作成
                var dcs = new DataContractSerializer(typeof(T));

                using (var xr = XmlReader.Create(filePath))
                {
                    // The assignment happens only after ReadObject returns, so a failed read
                    // leaves objClass unchanged; the reader detects the file's encoding itself.
                    objClass = (T)dcs.ReadObject(xr);
                }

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
