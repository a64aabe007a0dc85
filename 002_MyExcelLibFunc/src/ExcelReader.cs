/*
 * Reads and edits worksheet ranges in workbook files through ClosedXML. Every public method loads
 * the workbook itself, or creates one in WriteCSV, and lets it go before returning, so no workbook
 * is kept between calls. Addresses such as "B3" are split into a row number and a 1-based column
 * number by ExcelFunc.CellStrToRowCol. The row loops walk down from the start row and stop on an
 * end row, on a run of empty rows or on a marker string in a chosen column. LockCell protects the
 * sheet and locks cells, and AllUnLockCell removes the protection and unlocks the range, both with
 * the password constant. The read, write and lock methods catch every exception and report failure
 * as null or false, while IsExistSheet and GetSheetNames let exceptions reach the caller.
 */
using ClosedXML.Excel;
using DocumentFormat.OpenXml.ExtendedProperties;
using MyLib.Func;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection.Metadata;

namespace MyExcelLib.Func
{
    public class ExcelReader
    {
        /// <summary>
        /// LockCell protects with this password and AllUnLockCell passes it to Unprotect, so a
        /// sheet protected by one can be unprotected by the other.
        /// </summary>
        const string sheeProtectPW = "<sheet-protect-password>";





        /// <summary>
        /// セル単品を抽象化したやつを
        /// </summary>
        public static Dictionary<string, string> ReadTargetCells(string path, string sheetName, List<string> cellTargets)
        {
            // Results are keyed by each address exactly as given. The same address listed twice
            // makes Add throw. That, a missing file or sheet, or a bad address all end in the
            // catch, which returns null rather than a partial dictionary.
            var ret = new Dictionary<string, string>();
            try
            {
                // FileShare.ReadWrite lets the file be read while another process has it open,
                // even for writing.
                using var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                using var book = new XLWorkbook(fs);
                var readSheet = book.Worksheet(sheetName);

                foreach (var target in cellTargets)
                {
                    // Value.ToString() turns every cell into text, so an empty cell gives an empty
                    // string.
                    var val = readSheet.Cell(target).Value.ToString();
                    ret.Add(target, val);
                }
            }
            catch (Exception ex)
            {
                ex.ToString();
                ret = null;
            }
            return ret;
        }



        /// <summary>
        /// "A1","Z10"形式で指定。startは左上,endは右下の終点
        /// Z10は=>ConvertInt()=26
        /// </summary>
        public static List<List<string>> Read(
            string path,
            string sheetName,
            string startStr,
            string endStr,
            (string, int)? blankConfig = null
            )
        {
            var ret = new List<List<string>>();

            try
            {
                // Rows are read from startNum across columns startColVal to endColVal. For "B2"
                // and "D5" that is columns 2 to 4 from row 2. With no blankConfig, the loop stops
                // after row 5 or after the first row whose cells are all empty, whichever comes
                // first.
                var (startNum, endNum, startColVal, endColVal) = ExcelFunc.CellStrToRowCol(startStr, endStr);

                using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    using (var book = new XLWorkbook(fs))
                    {
                        var sheet = book.Worksheet(sheetName);

                        // blankCount counts consecutive rows whose cell in the blankConfig column
                        // is empty and resets on a filled one. It only changes when that column
                        // lies inside the read columns; otherwise it stays 0.
                        int blankCount = 0;
                        int iRow = startNum;
                        while (true)
                        {
                            bool isEmptyRows = true;
                            var row = new List<string>();
                            for (var iCol = startColVal; iCol <= endColVal; iCol++)
                            {
                                var val = sheet.Cell(iRow, iCol).Value.ToString();
                                if (!string.IsNullOrEmpty(val))
                                {
                                    isEmptyRows = false;
                                }
                                
                                row.Add(val);

                                //空白判定のconfigあったら
                                if (blankConfig!=null)
                                {
                                    var (alp, num) = blankConfig.Value;

                                    // The letter is compared with the upper-case text from
                                    // ConvertAlphabet, so "C" matches column 3 but "c" never does.
                                    if (ExcelFunc.ConvertAlphabet(iCol) == alp)
                                        if (string.IsNullOrEmpty(val))
                                        {
                                            blankCount++;
                                        }
                                        else
                                        {
                                            blankCount = 0;
                                        }

                                }
                            }
                            // The row is added before the stop checks, so the row that ends the
                            // loop, empty or not, is part of the result.
                            ret.Add(row);



                            //blank判定ぶっこいてたら
                            if (isEmptyRows)
                            {
                                // A fully empty row ends the read at once without blankConfig.
                                // With blankConfig it only ends the read once blankCount has
                                // reached Item2: ("C", 3) needs column C empty in this row and the
                                // two before it.
                                if (blankConfig == null)
                                    break;

                                var emptyBreakCnt = blankConfig.Value.Item2;
                                if(emptyBreakCnt <= blankCount)
                                    break;
                                
                            }
                            //endの書式守る奴ら
                            if ((0 < endNum && endNum <= iRow) //end設定してたら
                                ||
                                (endNum < 0 && blankConfig != null && blankConfig.Value.Item2 <= blankCount)) //end指定してなくてblank判定のconfigあったら(endrowd = -1)
                            {
                                // With a negative endNum and blankConfig, reaching the blank run
                                // stops the read even when other columns of the row hold values.
                                // With endNum 0, only the empty-row check above can end the loop.
                                break;
                            }

                            //for文ならない更新
                            iRow++;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ex.ToString();
                // On any failure, even part way through, the rows built so far are dropped and
                // null is returned.
                ret = null;
            }


            return ret;
        }







        /// <summary>
        /// シートってあるかね？
        /// </summary>
        public static bool IsExistSheet(string path, string sheetName)
        {

            bool result = false;

            // FileShare.Read makes opening fail if another process has the file open for writing.
            // Nothing here is caught, so that or a missing file throws to the caller. The sheet
            // name match is exact and case-sensitive.
            using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                using (var book = new XLWorkbook(fs))
                {
                    result = book.Worksheets.Any(x => x.Name == sheetName);
                }
            }

            return result;
        }

        public static List<string> GetSheetNames(string path)
        {

            var result = new List<string>();

            using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                using (var book = new XLWorkbook(fs))
                {
                    // Names come back in the order the Worksheets collection enumerates them.
                    // Exceptions reach the caller as in IsExistSheet.
                    result = book.Worksheets.Select(x => x.Name).ToList();
                }
            }

            return result;
        }





        /// <summary>
        /// "A1","Z10"形式で指定。startは左上,endは右下の終点
        /// Z10は=>ConvertInt()=26
        /// リストの最後の行判定の特殊branchのやつ、endStrでnullが返ったのでね
        /// 
        /// <param name="endConfig">Item1:endPort, Item2:判定文字列</param>
        /// </summary>
        public static List<List<string>> ReadToEndKeyStr(
            string path,
            string sheetName,
            string startStr,
            string endStr,
            (string, string) endConfig,
            bool isOmitEmptyRow = true,
            int emptyBreakRowNum = 10
            )
        {

            var ret = new List<List<string>>();

            try
            {
                // endConfig.Item1 is an absolute column letter; the row list starts at startColVal.
                var endTargetColValInt = ExcelFunc.ConvertInt(endConfig.Item1);


                // Only the row of startStr and the columns of both addresses are used. The row
                // part of endStr is discarded, so the read length is set by the marker and the
                // empty-row limit.
                var (startNum, _, startColVal, endColVal) = ExcelFunc.CellStrToRowCol(startStr, endStr);

                using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    using (var book = new XLWorkbook(fs))
                    {
                        var sheet = book.Worksheet(sheetName);

                        var emptyRows = 0;
                        var iRow = startNum;
                        while (true)
                        {
                            bool isEmptyRows = true;
                            var row = new List<string>();
                            for (var iCol = startColVal; iCol <= endColVal; iCol++)
                            {
                                try
                                {

                                    var val = sheet.Cell(iRow, iCol).Value.ToString();
                                    if (!string.IsNullOrEmpty(val))
                                        isEmptyRows = false;
                                    row.Add(val);
                                }
                                catch (Exception ex)
                                {
                                    var ignoreMsg = ex.Message;
                                    // A failing cell read returns null straight from the method,
                                    // without reaching the outer catch.
                                    return null;
                                }
                            }
                            

                            // emptyRows counts consecutive fully empty rows and resets on any row
                            // with a value. With the default 10, the tenth empty row in a row
                            // stops the read and is not added. An emptyBreakRowNum of 0 or less
                            // stops after the first row and returns an empty list.
                            emptyRows = isEmptyRows ? emptyRows + 1 : 0;

                            //10行連続で空白行来たら，抜け目配線
                            if (emptyBreakRowNum <= emptyRows)
                                break;

                            //空白行判定され，除外設定でなければ，追加
                            if (!(isEmptyRows && isOmitEmptyRow))
                            {
                                // The marker row itself is not added. An empty row skipped by
                                // isOmitEmptyRow is never tested for the marker; when empty rows
                                // are kept, they are tested and added like the others. Start "B3"
                                // with endConfig ("D", "END") checks row[4 - 2], the third value.
                                // A marker column outside the read columns makes the index throw,
                                // and the method returns null.
                                if (row[endTargetColValInt - startColVal] == endConfig.Item2)
                                    break;
                                ret.Add(row);
                            }

                            //stepRow
                            iRow++;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ex.ToString();
                ret = null;
            }


            return ret;
        }



        public static bool WriteCSV(
            string csvBody,
            string path,
            string sheetName = "Sheet1",
            string startStr = "A1",
            string csvSeparator = ",",
            string csvNewLineCode = "\r\n"
            )
        {
            var ret = false;
            try
            {
                // "Z1" only fills the second argument, and just the start row and column are used.
                // Values go rightward and downward from startStr with no end limit.
                var (startRow, _, startCol, _) = ExcelFunc.CellStrToRowCol(startStr, "Z1");


                XLWorkbook book;

                //file有る?
                if (System.IO.File.Exists(path))
                {
                    book = new XLWorkbook(path);
                }
                else
                {
                    book = new XLWorkbook();
                    book.AddWorksheet(sheetName);
                }

                // An existing file must already contain sheetName, or Worksheet throws and false
                // is returned. A new workbook gets a sheet of that name.
                var sheet = book.Worksheet(sheetName);


                var iRow = startRow;
                // Each piece of csvBody split on csvNewLineCode becomes one row. Each piece of
                // that row split on csvSeparator goes into the next cell to the right.
                foreach (var srcRow in MyString.Split(csvBody, csvNewLineCode))
                {
                    var iCol = startCol;
                    foreach (var srcVal in MyString.Split(srcRow, csvSeparator))
                    {
                        sheet.Cell(iRow, iCol++).Value = srcVal;
                    }
                    iRow++;
                }


                // The existence check is made again here: a file that existed is saved in place,
                // and otherwise SaveAs creates it at path.
                if (File.Exists(path))
                {
                    book.Save();
                }
                else
                {
                    book.SaveAs(path);
                }

                // ret becomes true only after the save has returned.
                ret = true;
            }
            catch (Exception ex)
            {
                ex.ToString();
                ret = false;
            }

            return ret;
        }

        public static bool LockCell(
            string path,
            string sheetName,
            string startStr,
            string endStr,
            (string, string) endConfig
            )
        {
            var _logCnt = 0;
            var ret = false;
            try
            {
                //tryはいる
                _logCnt++;
                if (_logCnt <= 2)
                    LockCellMain();
                // true is set only when LockCellMain returns without throwing, which means after
                // book.Save.
                ret = true;
            }
            catch (DocumentFormat.OpenXml.Packaging.OpenXmlPackageException ex)
            {
                // Exceptions are swallowed, so a failure leaves the file unchanged and false is
                // returned.
                ex.ToString().Contains("Invalid Hyperlink");
            }
            catch (Exception ex)
            {
                ex.ToString();
            }
            return ret;


            void LockCellMain()
            {

                var tableEndColVal = ExcelFunc.ConvertInt(endConfig.Item1);


                var (startNum, _, startColVal, endColVal) = ExcelFunc.CellStrToRowCol(startStr, endStr);
                // The file is opened for reading and writing, so it must exist and be writable.
                // The Save at the end writes back through this stream.
                using (var fs = new FileStream(path, FileMode.Open))
                {
                    using (var book = new XLWorkbook(fs))
                    {
                        var sheet = book.Worksheet(sheetName);
                        // Protection is added only when absent, so an already protected sheet
                        // keeps its existing password and settings.
                        if (!sheet.IsProtected)
                        {
                            sheet.Protect(sheeProtectPW, XLProtectionAlgorithm.Algorithm.SimpleHash);
                        }

                        var emptyRows = 0;
                        var iRow = startNum;
                        while (true)
                        {
                            var isEmptyRows = true;
                            var row = new List<string>();
                            for (var iCol = startColVal; iCol <= endColVal; iCol++)
                            {
                                var val = sheet.Cell(iRow, iCol).Value.ToString();
                                row.Add(val);
                                if (!string.IsNullOrEmpty(val))
                                    isEmptyRows = false;

                                // A cell is locked unless its background is a theme color with
                                // exactly that tint. Matching cells keep whatever locked state
                                // they had, so this method never unlocks anything.
                                var fillColor = sheet.Cell(iRow, iCol).Style.Fill.BackgroundColor;
                                if (fillColor.ColorType != XLColorType.Theme)
                                {
                                    sheet.Cell(iRow, iCol).Style.Protection.SetLocked(true);
                                    continue;
                                }
                                if (Math.Abs(fillColor.ThemeTint - 0.7999816888943144) >= 0.0000000000000001)
                                {
                                    sheet.Cell(iRow, iCol).Style.Protection.SetLocked(true);
                                }



                            }
                            // The stop check runs after the whole row is processed, so the marker
                            // row's cells are locked too. As in ReadToEndKeyStr, the row list starts
                            // at startColVal.
                            if (row[tableEndColVal - startColVal] == endConfig.Item2)
                                break;
                            // emptyRows must exceed 10, so the eleventh consecutive empty row ends
                            // the walk. Those empty rows are still locked.
                            emptyRows = isEmptyRows ? emptyRows + 1 : 0;

                            //10行連続で空白行来たら，抜け目配線
                            if (10 < emptyRows)
                                break;


                            iRow++;
                        }
                        // Save writes the workbook back into the stream it was loaded from.
                        // Nothing is written if the loop threw.
                        book.Save();
                    }
                }
            }


        }

        public static bool AllUnLockCell(string path, string sheetName, string startStr, string endStr, (string, string) endConfig)
        {
            var ret = false;
            try
            {

                var tableEndColVal = ExcelFunc.ConvertInt(endConfig.Item1);


                var (startNum, _, startColVal, endColVal) = ExcelFunc.CellStrToRowCol(startStr, endStr);
                using (var fs = new FileStream(path, FileMode.Open))
                {
                    using (var book = new XLWorkbook(fs))
                    {
                        var sheet = book.Worksheet(sheetName);



                        if (sheet.IsProtected)
                        {
                            // Protection is removed with the shared password and not restored, so
                            // the sheet stays unprotected after this call.
                            sheet.Unprotect(sheeProtectPW);
                        }

                        var emptyRows = 0;
                        var iRow = startNum;
                        while (true)
                        {
                            var isEmptyRows = true;
                            var row = new List<string>();
                            for (var iCol = startColVal; iCol <= endColVal; iCol++)
                            {
                                var val = sheet.Cell(iRow, iCol).Value.ToString();
                                row.Add(val);
                                if (!string.IsNullOrEmpty(val))
                                    isEmptyRows = false;

                                // Every cell in the range is unlocked, whatever its fill, undoing
                                // locks from LockCell and any set before.
                                sheet.Cell(iRow, iCol).Style.Protection.SetLocked(false);
                            }

                            // The stop rules match LockCell: the marker row is unlocked before
                            // this check ends the loop, and more than 10 consecutive empty rows
                            // also end it.
                            if (row[tableEndColVal - startColVal] == endConfig.Item2)
                                break;

                            emptyRows = isEmptyRows ? emptyRows + 1 : 0;

                            //10行連続で空白行来たら，抜け目配線
                            if (10 < emptyRows)
                                break;


                            iRow++;
                        }
                        book.Save();
                    }
                }
                // true comes only after the save. An exception before the save leaves false and
                // the file unchanged.
                ret = true;


            }
            catch (Exception ex)
            {
                ex.ToString();
            }
            return ret;
        }
        static Uri FixUri(string brokenUri)
        {
            // The argument is ignored, and every call returns the same fixed Uri.
            return new Uri("http://broken-link/");
        }
    }
}
