/*
 * Tests the ExcelReader, ExcelWriter and ExcelFunc helpers on small workbooks built with ClosedXML
 * in temporary folders. The tests cover range reads and their stopping rules, single-cell reads,
 * sheet checks, CSV import, cell locking, sheet writes and renames, and column-letter arithmetic.
 * Each test builds its own workbook, so tests share no files.
 */
using ClosedXML.Excel;
using MyExcelLib.Func;
using static Tests.TestUtil;

namespace Tests
{
    public class ExcelTests
    {
        /// <summary>Sheet "s": a1 b1 / a2 b2 / a3 _ / (empty) / a5 _.  Sheet "k": x / (empty) / y / END / z.</summary>
        private static string MakeBook()
        {
            var path = Path.Combine(NewTempDir(), "b.xlsx");
            using var book = new XLWorkbook();
            var s = book.AddWorksheet("s");
            s.Cell("A1").Value = "a1"; s.Cell("B1").Value = "b1";
            s.Cell("A2").Value = "a2"; s.Cell("B2").Value = "b2";
            s.Cell("A3").Value = "a3";
            s.Cell("A5").Value = "a5";
            var k = book.AddWorksheet("k");
            // Row 2 of sheet k is empty and END sits in row 4, so the marker and empty-row rules
            // can be told apart.
            k.Cell("A1").Value = "x"; k.Cell("A3").Value = "y"; k.Cell("A4").Value = "END"; k.Cell("A5").Value = "z";
            book.SaveAs(path);
            return path;
        }

        /// <summary>
        /// Flattens each row to its cells joined by |, so a row reads like "a1|b1".
        /// </summary>
        private static string[] Rows(List<List<string>> rows) => rows.Select(r => string.Join("|", r)).ToArray();

        [Fact]
        public void Read_StopsAtEndRow_AtEmptyRow_OrAfterBlankColumnRun()
        {
            var path = MakeBook();

            // With end cell B2, the read covers exactly A1:B2, two rows.
            var toEnd = ExcelReader.Read(path, "s", "A1", "B2");
            Assert.Equal(new[] { "a1|b1", "a2|b2" }, Rows(toEnd));

            // With only an end column, reading runs to the first fully empty row; row 4 is kept as
            // two empty strings and is the last row returned, so a5 is not reached.
            var toEmpty = ExcelReader.Read(path, "s", "A1", "B");
            Assert.Equal(4, toEmpty.Count);
            Assert.Equal(new[] { "", "" }, toEmpty[3]);

            // Column B is blank from row 3: the empty row 4 counts 2 of 3, row 5 reaches 3.
            var blankRun = ExcelReader.Read(path, "s", "A1", "B", ("B", 3));
            // Row 5, where the blank run reaches three, is still returned before reading stops.
            Assert.Equal(5, blankRun.Count);
            Assert.Equal(new[] { "a5", "" }, blankRun[4]);

            // An unknown sheet gives null rather than an empty list.
            Assert.Null(ExcelReader.Read(path, "none", "A1", "B"));
        }

        [Fact]
        public void ReadTargetCellsAndSheets()
        {
            var path = MakeBook();

            // B3 has no value and comes back as an empty string, not as a missing key.
            var cells = ExcelReader.ReadTargetCells(path, "s", new List<string> { "A1", "B2", "B3" });
            Assert.Equal(new Dictionary<string, string> { ["A1"] = "a1", ["B2"] = "b2", ["B3"] = "" }, cells);
            // A missing workbook gives null.
            Assert.Null(ExcelReader.ReadTargetCells(path + ".none", "s", new List<string> { "A1" }));

            Assert.True(ExcelReader.IsExistSheet(path, "k"));
            Assert.False(ExcelReader.IsExistSheet(path, "none"));
            // Sheet names come back in workbook order.
            Assert.Equal(new[] { "s", "k" }, ExcelReader.GetSheetNames(path));
        }

        [Fact]
        public void ReadToEndKeyStr_StopsAtMarker_OmitsOrBreaksOnEmptyRows()
        {
            var path = MakeBook();

            // Rows are read from A1 until column A holds END; the empty row 2 is dropped by
            // default.
            Assert.Equal(new[] { "x", "y" }, Rows(ExcelReader.ReadToEndKeyStr(path, "k", "A1", "A1", ("A", "END"))));
            // With isOmitEmptyRow false, the empty row stays as an empty string.
            Assert.Equal(new[] { "x", "", "y" }, Rows(ExcelReader.ReadToEndKeyStr(path, "k", "A1", "A1", ("A", "END"), isOmitEmptyRow: false)));
            // emptyBreakRowNum 1 stops at the first empty row, before y is read.
            Assert.Equal(new[] { "x" }, Rows(ExcelReader.ReadToEndKeyStr(path, "k", "A1", "A1", ("A", "END"), emptyBreakRowNum: 1)));
            // Starting at A3 with a marker that never appears, reading passes END and z and stops
            // after two empty rows, giving y, END, z.
            Assert.Equal(new[] { "y", "END", "z" }, Rows(ExcelReader.ReadToEndKeyStr(path, "k", "A3", "A1", ("A", "none"), emptyBreakRowNum: 2)));
            // A range from column B finds the marker in column B.
            Assert.Equal(new[] { "b1" }, Rows(ExcelReader.ReadToEndKeyStr(path, "s", "B1", "B1", ("B", "b2"))));
        }

        [Fact]
        public void WriteCSV_IntoNewBook_ThenIntoTheExistingBook()
        {
            var path = Path.Combine(NewTempDir(), "w.xlsx");

            // The first write creates the workbook and sheet S, placing 1,2 / 3,4 from B2 to C3.
            Assert.True(ExcelReader.WriteCSV("1,2\r\n3,4", path, "S", "B2"));
            // The second write goes into the existing book with tab separators from A1, and the
            // earlier cells stay.
            Assert.True(ExcelReader.WriteCSV("x\ty", path, "S", "A1", "\t"));

            var cells = ExcelReader.ReadTargetCells(path, "S", new List<string> { "A1", "B1", "B2", "C3" });
            // Values come back in the requested order: A1 x, B1 y, B2 1, C3 4.
            Assert.Equal(new[] { "x", "y", "1", "4" }, cells.Values);
            // For an existing book, a sheet it lacks gives false.
            Assert.False(ExcelReader.WriteCSV("z", path, "Other"));
        }

        [Fact]
        public void LockCell_ProtectsAndLocksAllButTintedCells_AllUnLockCellUndoesIt()
        {
            var path = Path.Combine(NewTempDir(), "l.xlsx");
            using (var book = new XLWorkbook())
            {
                var s = book.AddWorksheet("L");
                s.Cell("B1").Value = "a";
                s.Cell("B2").Value = "input";
                // The tinted B2 is expected to stay unlocked.
                s.Cell("B2").Style.Fill.BackgroundColor = XLColor.FromTheme(XLThemeColor.Accent1, 0.7999816888943144);
                s.Cell("B3").Value = "END";
                s.Cell("B4").Value = "after";
                // All four cells start unlocked so the assertions show exactly what LockCell
                // locks.
                s.Range("B1:B4").Style.Protection.Locked = false;
                book.SaveAs(path);
            }

            // The range starts at column B, where the marker is.
            ExcelReader.LockCell(path, "L", "B1", "B1", ("B", "END"));
            using (var book = new XLWorkbook(path))
            {
                var s = book.Worksheet("L");
                Assert.True(s.IsProtected);
                Assert.Equal(new[] { true, false, true, false }, Enumerable.Range(1, 4).Select(r => s.Cell(r, 2).Style.Protection.Locked));
            }

            // Removes protection and unlocks B1 to B3 again; row 4 is not checked.
            ExcelReader.AllUnLockCell(path, "L", "B1", "B1", ("B", "END"));
            using (var book = new XLWorkbook(path))
            {
                var s = book.Worksheet("L");
                Assert.False(s.IsProtected);
                Assert.All(Enumerable.Range(1, 3), r => Assert.False(s.Cell(r, 2).Style.Protection.Locked));
            }
        }

        [Fact]
        public void ExcelWriter_WritesRenamesAndSaves()
        {
            var path = MakeBook();
            var copy = Path.Combine(Path.GetDirectoryName(path)!, "copy.xlsx");

            // Changes reach disk only on Save or SaveAs; the using block disposes the writer
            // afterwards.
            using (var writer = new ExcelWriter(path))
            {
                Assert.True(writer.Write("s", "C1", "new"));
                // An unknown sheet gives false and writes nothing.
                Assert.False(writer.Write("none", "C1", "lost"));
                Assert.True(writer.ChangeSheetName("s", "t"));
                // Renaming to a name another sheet already has gives false.
                Assert.False(writer.ChangeSheetName("t", "k"));
                // Renaming a sheet that does not exist still gives true.
                Assert.True(writer.ChangeSheetName("none", "u"));
                writer.Save();
                // Save rewrites the original and SaveAs writes a copy, so both files are checked
                // below.
                writer.SaveAs(copy);
            }

            foreach (var p in new[] { path, copy })
            {
                Assert.Equal(new[] { "t", "k" }, ExcelReader.GetSheetNames(p));
                Assert.Equal("new", ExcelReader.ReadTargetCells(p, "t", new List<string> { "C1" })["C1"]);
            }
        }

        [Fact]
        public void ExcelFunc_ConvertsColumnsAndCells()
        {
            // Letters are read as base 26 with A as 1: AZ is 1 × 26 + 26 = 52.
            Assert.Equal(new[] { 1, 26, 27, 28, 52 }, new[] { "A", "Z", "AA", "AB", "AZ" }.Select(x => ExcelFunc.ConvertInt(x)));
            // zeroStart shifts the result down by one, so A becomes 0.
            Assert.Equal(0, ExcelFunc.ConvertInt("A", zeroStart: true));
            // Reverse conversion; 0 has no letters and gives an empty string.
            Assert.Equal(new[] { "A", "Z", "AA", "AZ", "" }, new[] { 1, 26, 27, 52, 0 }.Select(ExcelFunc.ConvertAlphabet));
            // Each cell name gives its row then column: B12 is row 12, column 2, and AA3 is row 3,
            // column 27.
            Assert.Equal((12, 3, 2, 27), ExcelFunc.CellStrToRowCol("B12", "AA3"));
        }
    }
}
