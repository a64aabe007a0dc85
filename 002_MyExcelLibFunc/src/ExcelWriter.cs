/*
 * Keeps one workbook open for a series of edits. The constructor opens the file and loads it, and
 * Write and ChangeSheetName change the workbook in memory. Save writes it back to the file and
 * SaveAs to another path, and Dispose closes the stream and the workbook. Changes reach disk only
 * through Save or SaveAs. After Dispose, the other methods do nothing or return false.
 */
using ClosedXML.Excel;
using System;
using System.IO;
using System.Linq;

namespace MyExcelLib.Func
{
    public class ExcelWriter : IDisposable
    {


        private string _BookPath;
        private XLWorkbook? _Book = null;
        private FileStream? _fs = null;


        public ExcelWriter(string bookPath)
        {
            this._BookPath = bookPath;

            // FileShare.ReadWrite lets other processes keep the file open while this writer holds
            // it for its whole lifetime.
            this._fs = new FileStream(bookPath, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
            try
            {
                this._Book = new XLWorkbook(this._fs);
            }
            catch
            {
                // Not a workbook: the stream is closed before the exception goes on.
                this._fs.Close();
                throw;
            }
        }


        public bool Write(string sheetName, string cellStr, string val)
        {
            var ret = false;

            try
            {
                // A missing sheet or a bad cell address throws. The catch swallows it, so the
                // write is skipped and false is returned.
                var toUse = this._Book?.Worksheet(sheetName);
                if (toUse != null)
                {
                    toUse.Cell(cellStr).Value = val;
                    ret = true;
                }

            }
            catch (Exception ex)
            {
                var log = ex.Message;
            }

            return ret;

        }

        /// <summary>
        /// srcName という名前のsheetをdestNameという名前に変更
        /// </summary>
        /// <param name="srcSheetName"></param>
        /// <param name="destSheetName"></param>
        public bool ChangeSheetName(string srcSheetName, string destSheetName)
        {
            if (this._Book == null)
                return false;

            var ret = true;

            // When no sheet has srcSheetName, nothing is renamed and true is still returned. false
            // comes only from a rename that throws or from a disposed writer.
            if (this._Book.Worksheets.Any(x => x.Name == srcSheetName))
            {
                try
                {
                    this._Book.Worksheet(srcSheetName).Name = destSheetName;
                }
                catch (Exception ex)
                {
                    ret = false;
                }
            }

            return ret;
        }

        public void Save()
        {
            if (this._Book == null)
            {
                return;
            }
            this._Book.Save();

        }

        public void SaveAs(string savePath)
        {
            if (this._Book == null)
            {
                return;
            }
            this._Book.SaveAs(savePath);
        }





        public void Dispose()
        {
            if (this._fs == null)
                return;


            // _fs is not cleared, so a second Dispose closes the stream again and then stops at
            // the _Book check.
            this._fs.Close();
            if (this._Book == null)
                return;

            this._Book.Dispose();
            this._Book = null;
        }
    }
}
