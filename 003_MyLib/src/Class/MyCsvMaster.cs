/*
 * Holds a table as a header list plus rows of (column, value) pairs, and converts it to and from
 * delimited text. ToCsvString writes cells in header order and quotes them through Escape. ReadCsv
 * fills Headers and Rows: ReadNextCsvRecord joins lines while a quote is open, and ParseCsvRecord
 * splits each record. The separator applies in both directions, but reading uses the reader's own
 * line breaks rather than NewLine.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace MyLib.Class
{
    public sealed class MyCsvMaster
    {
        #region プロパティ
        public List<string> Headers { get; private set; }

        /// <summary>
        /// 1行=List<(Key, Value)>
        /// </summary>
        public List<List<(string, string)>> Rows { get; private set; } = new List<List<(string, string)>>();

        /// <summary>列をFirstOrDefaultで取って値返却（ない時は""）</summary>
        public string GetVal(List<(string, string)> row, string key)
        {
            // FirstOrDefault on a value tuple yields (null, null) when no key matches, which the
            // null Item1 test detects; the first match wins among duplicate keys.
            var d = row.FirstOrDefault(x => x.Item1 == key);
            return d.Item1 == null ? "" : (d.Item2 ?? "");
        }

        /// <summary>列区切り。CSVは"," TSVは"\t"。カスタム可。</summary>
        public string Separate { get; private set; } = ",";

        /// <summary>改行コード。既定 CRLF / 可変可。</summary>
        public string NewLine { get; private set; } = "\r\n";
        #endregion

        #region コンストラクタ
        /// <summary>
        /// Headers must be non-empty; a null or empty separate or newLine keeps the defaults ","
        /// and CRLF.
        /// </summary>
        public MyCsvMaster(List<string> headers, string separate = null, string newLine = null)
        {
            if (headers == null || headers.Count == 0)
                throw new ArgumentException("ヘッダが空です。", nameof(headers));

            Headers = headers;

            if (!string.IsNullOrEmpty(separate)) Separate = separate;
            if (!string.IsNullOrEmpty(newLine)) NewLine = newLine;
        }
        #endregion

        #region パブリック
        /// <summary>
        /// Add時に<br />
        /// row.Add(("_PATH_", file.FullPath)); row.Add(("_NAME_", file.Name));
        /// </summary>
        public void AddRow(List<(string, string)> row)
        {
            Rows.Add(row);
        }

        /// <summary>CSVのヘッダに存在しない物がAddされたらfalse</summary>
        public bool CheckRow(List<(string, string)> row)
        {
            // Checks only that every header has a key in the row; keys outside Headers do not
            // affect the result.
            foreach (var header in Headers)
            {
                if (row.Any(x => x.Item1 == header) == false)
                {
                    return false;
                }
            }

            return true;
        }


        public string ToCsvString()
        {
            var sb = new StringBuilder(1024);

            for (int i = 0; i < Headers.Count; i++)
            {
                if (i > 0) sb.Append(Separate);
                sb.Append(Escape(Headers[i]));
            }

            sb.Append(NewLine);

            // Cells follow Headers order: a missing column becomes empty and keys outside Headers
            // are not written. With headers A,B and row [(B,"1")], the line is ",1".
            foreach (var dictRow in Rows)
            {
                for (int col = 0; col < Headers.Count; col++)
                {
                    if (col > 0) sb.Append(Separate);

                    var header = Headers[col];

                    var val = dictRow.FirstOrDefault(x => x.Item1 == header);

                    var strVal = (val.Item1 == null ? "" : (val.Item2 ?? ""));

                    sb.Append(Escape(strVal));
                }
                sb.Append(NewLine);
            }

            return sb.ToString();
        }

        /// <summary>CSVデータをRows,Headersに読み込む
        /// 日本語文字のカンマ読込縛りに引っかかることがあるので、ヘルパーを追加した。</summary>
        public bool ReadCsv(
            string path,
            bool existsHeader = true,
            int skipLines = 0,
            Encoding encoding = null)
        {
            if (string.IsNullOrEmpty(path))
                throw new ArgumentException("path が空です。", nameof(path));
            // A missing file returns false before Rows is cleared, so earlier data stays.
            if (!File.Exists(path))
                return false;

            if (skipLines < 0) skipLines = 0;

            Rows.Clear();

            // Default is UTF-8 without BOM, but a BOM in the file still switches the reader's
            // encoding.
            Encoding enc = encoding ?? new UTF8Encoding(false);

            string sourcePathForReader = path;
            string tempCopyPath = null;

            try
            {
                try
                {
                    // The open is only a probe and is closed at once.
                    using (var probe = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    { /* 開けるならそのまま */ }
                }
                catch (IOException)
                {
                    // 共有/排他でブロックされる場合は一時コピーから読み込む
                    tempCopyPath = Path.GetTempFileName();
                    File.Copy(path, tempCopyPath, true);
                    // Reading switches to the copy only after it succeeds; a failed copy leaves
                    // the original path in place.
                    sourcePathForReader = tempCopyPath;
                }
            }
            catch
            {
                // その他の例外は無視してそのまま読み込む
            }

            // A temporary copy is deleted when this stream closes, on every return and exception.
            using (var fs = new FileStream(sourcePathForReader, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete, 4096,
                sourcePathForReader == tempCopyPath ? FileOptions.DeleteOnClose : FileOptions.None))
            using (var sr = new StreamReader(fs, enc, detectEncodingFromByteOrderMarks: true))
            {
                // --- スキップ処理（CSVレコード単位） ---
                for (int i = 0; i < skipLines; i++)
                {
                    // Skipping counts records, so a quoted field spanning several lines counts as
                    // one line. Running out of data returns false.
                    if (ReadNextCsvRecord(sr) == null) return false;
                }

                // --- ヘッダ/最初の行 ---
                var first = ReadNextCsvRecord(sr);
                if (first == null) return false;

                var firstFields = ParseCsvRecord(first, Separate);

                if (existsHeader)
                {
                    // With a header line, the file's fields replace the constructor's headers, and
                    // null fields become empty names.
                    Headers = firstFields.Select(x => x ?? "").ToList();
                }
                else
                {
                    if (Headers == null || Headers.Count == 0)
                    {
                        // Names Col1, Col2 and so on are generated from the first record's field
                        // count only when no headers exist.
                        int n = firstFields.Count;
                        Headers = Enumerable.Range(1, n).Select(i => $"Col{i}").ToList();
                    }

                    var row = new List<(string, string)>(Headers.Count);
                    for (int i = 0; i < Headers.Count; i++)
                    {
                        string key = Headers[i];
                        // Fields beyond Headers.Count are dropped and missing ones become "": with
                        // headers A,B,C and record "1,2", the row is A=1, B=2, C="".
                        string val = (i < firstFields.Count) ? (firstFields[i] ?? "") : "";
                        row.Add((key, val));
                    }
                    Rows.Add(row);
                }

                // --- 続きのデータ ---
                while (true)
                {
                    var record = ReadNextCsvRecord(sr);
                    if (record == null) break;

                    var fields = ParseCsvRecord(record, Separate);

                    var row = new List<(string, string)>(Headers.Count);
                    for (int col = 0; col < Headers.Count; col++)
                    {
                        string key = Headers[col];
                        string val = (col < fields.Count) ? (fields[col] ?? "") : "";
                        row.Add((key, val));
                    }
                    Rows.Add(row);
                }

                return true;
            }
        }

        /// <summary>
        /// Returns one logical record, joining physical lines with '\n' while a quote stays open,
        /// or null at end of data. An unterminated quote makes it take the rest of the file as one
        /// record.
        /// </summary>
        private static string ReadNextCsvRecord(StreamReader sr)
        {
            var sb = new StringBuilder(256);

            while (true)
            {
                string line = sr.ReadLine();
                if (line == null)
                {
                    if (sb.Length == 0) return null; // ファイル終端
                    break; // バッファが残っていればそれをレコードとして返す
                }

                // ReadLine strips the line break, so an embedded break comes back as '\n' whatever
                // the file used.
                if (sb.Length > 0) sb.Append('\n');
                sb.Append(line);

                if (!IsUnclosedQuoted(sb.ToString()))
                    break; // クォートが閉じている＝レコード完成
                                   // 閉じていなければループ継続して続行行を結合
            }

            return sb.ToString();
        }

        // クォートが偶数（閉じている）かをざっくり判定
        internal static bool IsUnclosedQuoted(string text)
        {
            // Doubled quotes are skipped as a pair and do not toggle: for a,"x""y the state ends
            // open, so the record continues on the next line.
            bool inQ = false;
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '"')
                {
                    if (i + 1 < text.Length && text[i + 1] == '"') { i++; continue; } // エスケープされた""
                    inQ = !inQ;
                }
            }
            return inQ;
        }

        // クォート対応のCSVレコードパーサ（任意の区切り文字）
        internal static List<string> ParseCsvRecord(string record, string sep)
        {
            var fields = new List<string>(16);
            var cur = new StringBuilder(64);
            bool inQ = false;

            int i = 0;
            int sepLen = sep.Length;

            // Outside quotes, the separator ends a field and '"' opens quoting anywhere in the
            // field. Inside quotes, "" yields one quote and a lone quote closes. a,"b,""c""",d
            // parses to a | b,"c" | d.
            while (i < record.Length)
            {
                char ch = record[i];

                if (inQ)
                {
                    if (ch == '"')
                    {
                        if (i + 1 < record.Length && record[i + 1] == '"')
                        {
                            cur.Append('"'); i += 2; continue;
                        }
                        inQ = false; i++; continue;
                    }
                    else
                    {
                        cur.Append(ch); i++; continue;
                    }
                }
                else
                {
                    // sep may have several characters and is matched ordinally in full; an empty
                    // sep never splits.
                    if (sepLen > 0 && i + sepLen <= record.Length &&
                        string.Compare(record, i, sep, 0, sepLen, StringComparison.Ordinal) == 0)
                    {
                        fields.Add(cur.ToString()); cur.Clear(); i += sepLen; continue;
                    }
                    if (ch == '"') { inQ = true; i++; continue; }
                    cur.Append(ch); i++; continue;
                }
            }

            // The last field is always added, so "a," gives two fields and "" gives one empty
            // field.
            fields.Add(cur.ToString());
            return fields;
        }
        #endregion

        #region プライベート

        private string Escape(string s)
        {
            if (s == null) return "";

            // Quoting is needed for the separator, quotes, line breaks, or white space at either
            // end; a"b is written as "a""b".
            bool mustQuote =
                s.Contains(Separate) ||
                s.Contains('"') ||
                s.Contains('\n') ||
                s.Contains('\r') ||
                (s.Length > 0 && (char.IsWhiteSpace(s[0]) || char.IsWhiteSpace(s[s.Length - 1])));
            if (!mustQuote) return s;

            // 内部の " を "" に
            return "\"" + s.Replace("\"", "\"\"") + "\"";
        }
        #endregion
    }
}
