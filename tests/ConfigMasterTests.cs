/*
 * Tests ConfigMaster against real files: an xlsx workbook or a shift_jis TSV with fields
 * ProcessKey, Memo, KeyWord, 一致率, Cmd, Tag, PosNo. The tests cover the cache written to the
 * program folder and reused while the source is not newer, row selection by executable path, and
 * rate overrides that survive a reload. The constructor and Dispose both delete the cache and
 * override files, so each test starts and ends without them.
 */
using System.Text;
using ClosedXML.Excel;
using MikeShorcut.Class;
using MyLib.Func;
using static Tests.TestUtil;

namespace Tests
{
    /// <summary>ConfigMaster keeps its cache and rate overrides in ConfigDir: these tests run one at a time and remove them.</summary>
    public class ConfigMasterTests : IDisposable
    {
        /// <summary>
        /// Both files live in ConstaData.ConfigDir, which every ConfigMaster shares, hence the
        /// deletes around each test.
        /// </summary>
        private static readonly string CachePath = Path.Combine(ConstaData.ConfigDir, "config.cache.tsv");
        private static readonly string OverridePath = Path.Combine(ConstaData.ConfigDir, "rate_override.tsv");
        private const string NotepadPath = @"C:\Windows\NOTEPAD.EXE";
        /// <summary>
        /// Expected Show output for the full notepad row, fields in the order Show prints them.
        /// </summary>
        private const string NotepadRow = "notepad|保存|ほぞん|0.8|^s|file|12";

        /// <summary>
        /// Calling Dispose here clears files that an earlier failed run may have left.
        /// </summary>
        public ConfigMasterTests() => Dispose();

        public void Dispose()
        {
            File.Delete(CachePath);
            File.Delete(OverridePath);
        }

        /// <summary>
        /// Renders rows as pipe-joined fields separated by " / "; a null list makes Select throw,
        /// which fails the test.
        /// </summary>
        private static string Show(List<ConfigData>? rows) =>
            string.Join(" / ", rows!.Select(x => $"{x.ProcessKey}|{x.Memo}|{x.KeyWord}|{x.一致率}|{x.Cmd}|{x.Tag}|{x.PosNo}"));

        private static string MakeTsv(string body)
        {
            var path = Path.Combine(NewTempDir(), "config.tsv");
            // Written in shift_jis so the Japanese text checks the encoding used for TSV reading.
            MyFileIO.OutputFile(path, body, true, "shift_jis");
            return path;
        }

        [Fact]
        public void Xlsx_LoadsValidRows_WritesCache_AndReadsItUntilTheBookIsNewer()
        {
            var xlsx = Path.Combine(NewTempDir(), "config.xlsx");
            using (var book = new XLWorkbook())
            {
                var sheet = book.AddWorksheet("data");
                // Row 1 is a header, so data row r goes to sheet row r + 2.
                sheet.Cell("A1").Value = "ProcessKey";
                // Four data rows: a valid notepad row, one whose rate is not a number, one with an
                // empty Cmd, and a common row with an empty ProcessKey; only the first and last
                // are expected to load.
                var rows = new[]
                {
                    new XLCellValue[] { "notepad", "保存", "ほぞん", 0.8, "^s", "file", 12 },
                    new XLCellValue[] { "notepad", "bad rate", "x", "abc", "^x" },
                    new XLCellValue[] { "", "no cmd", "y", 0.5, "" },
                    new XLCellValue[] { "", "コピー", "こぴー", 0.6, "^c" },
                };
                for (int r = 0; r < rows.Length; r++)
                    for (int c = 0; c < rows[r].Length; c++)
                        sheet.Cell(r + 2, c + 1).Value = rows[r][c];
                book.SaveAs(xlsx);
            }

            var config = new ConfigMaster();
            Assert.True(config.Load(xlsx, silent: true));
            // The key notepad selects rows for C:\Windows\NOTEPAD.EXE despite the case difference.
            Assert.Equal(NotepadRow, Show(config.GetTheAppConfig(NotepadPath)));
            // The common row has no Tag or PosNo, which read back as empty and 0.
            Assert.Equal("|コピー|こぴー|0.6|^c||0", Show(config.GetTheAppConfig("")));
            // Loading the workbook writes the cache file.
            Assert.True(File.Exists(CachePath));

            // Unchanged book: the (edited) cache is what loads.
            MyFileIO.OutputFile(CachePath, MyFileIO.InputFile(CachePath, "shift_jis").Replace("保存", "cached"), true, "shift_jis");
            // The cache was edited directly, so seeing cached proves this Load read the cache and
            // not the book.
            Assert.True(config.Load(xlsx, silent: true));
            Assert.Contains("|cached|", Show(config.GetTheAppConfig(NotepadPath)));

            // Making the book a minute newer forces the next Load to read the book again and
            // restore 保存.
            File.SetLastWriteTimeUtc(xlsx, DateTime.UtcNow.AddMinutes(1));
            Assert.True(config.Load(xlsx, silent: true));
            Assert.Equal(NotepadRow, Show(config.GetTheAppConfig(NotepadPath)));
        }

        [Fact]
        public void Tsv_LoadsShiftJisRows_AndPicksRowsByExePath()
        {
            // Rows: full, too short with four fields, bad rate, empty Cmd, and common; only the
            // first and last survive.
            var tsv = MakeTsv("notepad\t保存\tほぞん\t0.8\t^s\tfile\t12\r\n" +
                              "notepad\t短い\tx\t0.5\r\n" +
                              "notepad\tbad rate\tx\tabc\t^x\r\n" +
                              "\tno cmd\ty\t0.5\t\r\n" +
                              "\tコピー\tこぴー\t0.6\t^c\r\n");
            var config = new ConfigMaster();

            Assert.True(config.Load(tsv, silent: true));
            Assert.Equal(NotepadRow, Show(config.GetTheAppConfig(NotepadPath)));
            // The common rows only when the app has none of its own, and for the common palette ("").
            Assert.Equal("|コピー|こぴー|0.6|^c||0", Show(config.GetTheAppConfig(@"C:\Program Files\other.exe")));
            Assert.Equal("|コピー|こぴー|0.6|^c||0", Show(config.GetTheAppConfig("")));
            // A null path gives null, which ShowCurrentPad relies on when GetExePath fails.
            Assert.Null(config.GetTheAppConfig(null!));
        }

        [Fact]
        public void AdjustRate_ClampsChangesEveryRowOfThePair_AndIsReappliedOnLoad()
        {
            // Two rows share the keyword ほぞん; the third has とじる.
            var tsv = MakeTsv("notepad\t保存\tほぞん\t0.8\t^s\r\nnotepad\t保存2\tほぞん\t0.8\t^+s\r\nnotepad\t閉じる\tとじる\t0.8\t%{F4}\r\n");
            var config = new ConfigMaster();
            Assert.True(config.Load(tsv, silent: true));

            // The delta is added to the current rate and the result clamped to 0..1: 0.8 + 0.5
            // gives 1.0, 1.0 - 2.0 gives 0.0, then 0.0 + 0.25 gives 0.25.
            Assert.Equal(1.0, config.AdjustRate("notepad", "ほぞん", 0.5));
            Assert.Equal(0.0, config.AdjustRate("notepad", "ほぞん", -2.0));
            Assert.Equal(0.25, config.AdjustRate("notepad", "ほぞん", 0.25));
            // Both ほぞん rows change, and the とじる row keeps 0.8.
            Assert.Equal(new[] { 0.25, 0.25, 0.8 }, config.GetTheAppConfig(NotepadPath)!.Select(x => x.一致率));

            // A fresh instance loading the same TSV gets 0.25 again, from rate_override.tsv.
            var reloaded = new ConfigMaster();
            Assert.True(reloaded.Load(tsv, silent: true));
            Assert.Equal(new[] { 0.25, 0.25, 0.8 }, reloaded.GetTheAppConfig(NotepadPath)!.Select(x => x.一致率));
        }

        [Fact]
        public void Load_MissingFileOrOtherExtension_GivesFalse()
        {
            var config = new ConfigMaster();

            // A missing file and a .csv extension both give false.
            Assert.False(config.Load(Path.Combine(NewTempDir(), "none.xlsx"), silent: true));
            Assert.False(config.Load(TempFile("a\tb\tc\t0.5\td", "config.csv"), silent: true));
        }
    }
}
