/*
 * Loads configuration rows from an .xlsx sheet or a Shift-JIS TSV file into one shared list, and
 * then lays learned rate values from a separate override file over them. For .xlsx files, Load
 * first tries a TSV cache whose header records the workbook path and its UTC last-write ticks. If
 * the header does not match, it reads Excel and rewrites the cache. AdjustRate moves one row's
 * rate within 0..1, updates the loaded rows and rewrites the override file. GetTheAppConfig picks
 * rows whose ProcessKey occurs in an application path, and falls back to rows with an empty
 * ProcessKey.
 */
using System.Collections.Generic;
using System.Linq;
using MyExcelLib.Func;
using MyLib.Func;
using MyWpfLib.Func;

namespace MikeShorcut.Class
{
    /// <summary>
    /// Every loader writes into _ConfigData. LoadTsvBody and a successful LoadExcel clear it first,
    /// so each load replaces the rows rather than adding to them.
    /// </summary>
    internal class ConfigMaster
    {
        //======================================
        #region Excel読込・TSV読込（従来仕様）
        //======================================
        private bool LoadExcel(string configPath)
        {
            //dataシートのA2からG列までを読み込む
            var dataList = ExcelReader.Read(configPath, "data", "A2", "G", (excel2003Limit: "E", maxRows: 30));
            // Returning before Clear means a failed Excel read leaves the rows from the previous
            // load in place.
            if (dataList == null)
            {
                //読み込めなかった場合
                MyMsgBox.ErrOK(ConstaData.TitleName, "設定Excel読み込み失敗");
                return false;
            }
            _ConfigData.Clear();
            foreach (var data in dataList)
            {
                ConfigData configData = new ConfigData();
                // Each cell goes through Sanitize, so text read from Excel holds no tab or newline
                // that could break the cache TSV later.
                configData.ProcessKey = Sanitize(data[0]).Trim();
                configData.Memo = Sanitize(data[1]).Trim();
                configData.KeyWord = Sanitize(data[2]).Trim();
                
                string rateStr = Sanitize(data[3]).Trim();
                // A row is kept only if its rate cell parses as a double and its Cmd is not empty;
                // for example, rate "0.8" with an empty Cmd is dropped.
                if (MyTypeJudge.IsDouble(rateStr))
                {
                    configData.一致率 = double.Parse(rateStr);
                    configData.Cmd = Sanitize(data[4]).Trim();
                    // Tag and position columns are optional; a shorter row keeps Tag "" and PosNo
                    // 0.
                    if (6 <= data.Count)
                    {
                        configData.Tag = Sanitize(data[5]).Trim();
                    }
                    // A missing or non-integer position leaves PosNo at 0, which PadView2 treats
                    // as no fixed grid cell.
                    string posStr = 7 <= data.Count ? Sanitize(data[6]).Trim() : "";
                    if (MyTypeJudge.IsInt(posStr))
                    {
                        configData.PosNo = int.Parse(posStr);
                    }
                    if (!string.IsNullOrEmpty(configData.Cmd))
                    {
                        _ConfigData.Add(configData);
                    }
                }
            }
            return true;
        }

        // キャッシュ・TSV共通：ヘッダ行 (#SRC\t<xlsxパス>\t<最終更新UTCティック>)
        private const string CacheHeaderPrefix = "#SRC\t";

        /// <summary>
        /// TSV本文(ヘッダ行付きでも、その場合は呼び出し側で除いて渡してもよい)から設定を読み込む共通処理
        /// </summary>
        private bool LoadTsvBody(string body)
        {
            // Lines are split on "\r\n", the same separator the cache and override writers use.
            List<string> lines = MyString.Split(body, "\r\n");
            _ConfigData.Clear();
            foreach (var line in lines)
            {
                if (string.IsNullOrEmpty(line)) { continue; }
                // キャッシュのヘッダ行は無視
                if (line.StartsWith(CacheHeaderPrefix)) { continue; }
                var fields = MyString.Split(line, "\t");
                // Lines with fewer than five tab-separated fields are skipped, and fields past the
                // seventh are ignored.
                if (fields.Count < 5) { continue; }
                ConfigData configData = new ConfigData();
                configData.ProcessKey = fields[0].Trim();
                configData.Memo = fields[1].Trim();
                configData.KeyWord = fields[2].Trim();
                string rateStr = fields[3].Trim();
                if (MyTypeJudge.IsDouble(rateStr))
                {
                    configData.一致率 = double.Parse(rateStr);
                    configData.Cmd = fields[4].Trim();
                    if (6 <= fields.Count)
                    {
                        configData.Tag = fields[5].Trim();
                    }
                    string posStr = 7 <= fields.Count ? fields[6].Trim() : "";
                    if (MyTypeJudge.IsInt(posStr))
                    {
                        configData.PosNo = int.Parse(posStr);
                    }
                    if (!string.IsNullOrEmpty(configData.Cmd))
                    {
                        _ConfigData.Add(configData);
                    }
                }
            }
            // Returns true whenever parsing finishes, even when no row survives and the list is
            // empty.
            return true;
        }

        private bool LoadTsv(string configPath)
        {
            // Read as Shift-JIS, the same encoding used to write the cache and override files.
            string tsvBody = MyFileIO.InputFile(configPath, "shift_jis");
            return LoadTsvBody(tsvBody);
        }
        #endregion
        //======================================
        /// <summary>
        /// 設定ファイルを読込 
        /// </summary>
        /// <param name="configPath"></param>
        /// <param name="silent">起動時の自動ロードなど、見つからないのが正常なケースではエラーを出さない</param>
        public bool Load(string configPath, bool silent = false)
        {
            // 存在しなければ従来どおりエラーOK(自動ロード時はユーザーに見せない)
            if (!System.IO.File.Exists(configPath))
            {
                // With silent set, a missing file only returns false and shows nothing.
                if (!silent)
                {
                    MyMsgBox.ErrOK(ConstaData.TitleName, $"存在しません。\r\n{configPath}");
                }
                return false;
            }

            // *.xlsx = Excel、*.tsv = TSV
            string lower = configPath.ToLower();
            bool result;
            if (lower.EndsWith(".xlsx"))
            {
                // 起動を速くするため、キャッシュファイル(config.cache.tsv)を使う。
                // 更新検知：Excel最終更新時刻(UTC Ticks文字列)をヘッダに埋めて突合
                string cachePath = GetCachePath();
                // The cache is used only when its header names this workbook and holds its current
                // write time; otherwise the workbook is read.
                if (TryLoadCache(configPath, cachePath))
                {
                    result = true;
                }
                else
                {
                    result = LoadExcel(configPath);
                    if (result)
                    {
                        // The cache is rewritten only after a successful Excel read, from the
                        // freshly loaded rows.
                        TrySaveCache(configPath, cachePath);
                    }
                }
            }
            else if (lower.EndsWith(".tsv"))
            {
                // TSV files are read directly and never go through the cache.
                result = LoadTsv(configPath);
            }
            else
            {
                if (!silent)
                {
                    MyMsgBox.ErrOK(ConstaData.TitleName,
                        "対応外フォーマットです。\r\n対応フォーマット=*.xlsx,*.tsv");
                }
                return false;
            }

            // 学習で直した精度を最後に重ねる（元データは触らない）
            if (result)
            {
                // Overrides are applied after the cache is saved, so the cache keeps the
                // workbook's own rates and the learned values are laid over them on every load.
                LoadRateOverrides();
                ApplyRateOverrides();
            }
            return result;
        }

        //======================================
        #region 精度の上書き（学習機能）

        // Excel/TSVの元データは触らない。
        // 学習で直した値だけを別の小さいファイルに足して、読み込み時に重ねる。
        private static string GetOverridePath()
        {
            // Kept in ConfigDir next to the cache file.
            return System.IO.Path.Combine(ConstaData.ConfigDir, "rate_override.tsv");
        }

        // ProcessKeyとKeyWordの組で1行を引く（シンボル名に依存しない安定キー）
        private static string OverrideKey(string processKey, string keyWord)
        {
            // For example, "NOTEPAD" and "save" give "NOTEPAD\tsave"; joining with a tab makes the
            // key two columns when written, which LoadRateOverrides reads back as fields 0 and 1.
            return processKey + "\t" + keyWord;
        }

        /// <summary>
        /// Maps an OverrideKey to a rate. LoadRateOverrides refills it on every load, and
        /// AdjustRate adds to it.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<string, double> _rateOverrides =
            new System.Collections.Generic.Dictionary<string, double>();

        private void LoadRateOverrides()
        {
            // Cleared before reading, so a missing override file leaves no learned values.
            _rateOverrides.Clear();
            try
            {
                string path = GetOverridePath();
                if (!System.IO.File.Exists(path)) { return; }
                string body = MyFileIO.InputFile(path, "shift_jis");
                foreach (string line in MyString.Split(body, "\r\n"))
                {
                    if (string.IsNullOrEmpty(line)) { continue; }
                    var fields = MyString.Split(line, "\t");
                    // Lines with fewer than three fields or a non-numeric rate are skipped; a
                    // later line with the same key overwrites an earlier one.
                    if (fields.Count < 3) { continue; }
                    if (MyTypeJudge.IsDouble(fields[2]))
                    {
                        _rateOverrides[OverrideKey(fields[0], fields[1])] = double.Parse(fields[2]);
                    }
                }
            }
            catch { }
        }

        // 読み込んだ後の_ConfigDataに、覚えておいた値を反映する
        private void ApplyRateOverrides()
        {
            if (_rateOverrides.Count == 0) { return; }
            foreach (var data in _ConfigData)
            {
                // Every row with the same ProcessKey and KeyWord gets the value, including
                // duplicate rows.
                if (_rateOverrides.TryGetValue(OverrideKey(data.ProcessKey, data.KeyWord), out double v))
                {
                    data.一致率 = v;
                }
            }
        }

        private void SaveRateOverrides()
        {
            try
            {
                var sb = new System.Text.StringBuilder();
                foreach (var kvp in _rateOverrides)
                {
                    // One line per entry: processKey, tab, keyword, tab, rate, which is the
                    // three-field layout LoadRateOverrides expects.
                    sb.Append(kvp.Key).Append('\t').Append(kvp.Value.ToString()).Append("\r\n");
                }
                // The whole file is written again from the dictionary each time.
                MyFileIO.OutputFile(GetOverridePath(), sb.ToString(), true, "shift_jis");
            }
            catch { }
        }

        /// <summary>
        /// 一致した候補の精度をdeltaずらして、次から効くように記憶する。
        /// 返した値はすぐ使えるように、読み込み済みの データ にも反映する。
        /// </summary>
        public double AdjustRate(string processKey, string keyWord, double delta)
        {
            // The starting value comes from the loaded row first, then from a stored override, and
            // otherwise is 0.5.
            var target = _ConfigData.FirstOrDefault(x => x.ProcessKey == processKey && x.KeyWord == keyWord);
            double current = target != null
                ? target.一致率
                : (_rateOverrides.TryGetValue(OverrideKey(processKey, keyWord), out double ex) ? ex : 0.5);
            // For example, 0.95 with delta 0.1 gives 1.05, which is clamped to 1.0; 0.05 with
            // delta -0.1 gives 0.0.
            double next = System.Math.Clamp(current + delta, 0.0, 1.0);

            // Stored even when no loaded row matches, so the value applies once such a row is
            // loaded.
            _rateOverrides[OverrideKey(processKey, keyWord)] = next;
            foreach (var data in _ConfigData)
            {
                if (data.ProcessKey == processKey && data.KeyWord == keyWord)
                {
                    data.一致率 = next;
                }
            }
            // Saved right away, so the adjustment survives the next Load.
            SaveRateOverrides();
            return next;
        }
        #endregion

        // Excel設定ファイルのキャッシュを使って起動速度の改善を図る
        private static string GetCachePath()
        {
            // One fixed cache path; the source path stored in the header tells whether the cache
            // belongs to the workbook being loaded.
            return System.IO.Path.Combine(ConstaData.ConfigDir, "config.cache.tsv");
        }

        /// <summary>
        /// キャッシュを試みる。読めて、かつキャッシュが今のExcelの状態を反映していれば読み込んで true を返す
        /// </summary>
        private bool TryLoadCache(string srcXlsxPath, string cachePath)
        {
            try
            {
                if (!System.IO.File.Exists(cachePath)) { return false; }
                string body = MyFileIO.InputFile(cachePath, "shift_jis");
                // The first line must be the #SRC header; a cache without one is ignored and Excel
                // is read instead.
                string firstLine = MyString.Split(body, "\r\n").FirstOrDefault() ?? "";
                if (!firstLine.StartsWith(CacheHeaderPrefix)) { return false; }
                var headerFields = MyString.Split(firstLine, "\t");
                if (headerFields.Count < 3) { return false; }
                string cachedSrcPath = headerFields[1];
                string cachedStamp = headerFields[2];
                // The path is compared without regard to case, so a different spelling of the same
                // Windows path still matches.
                if (!System.String.Equals(cachedSrcPath, srcXlsxPath, System.StringComparison.OrdinalIgnoreCase)) { return false; }
                // Ticks are compared as exact strings against what TrySaveCache wrote, so any
                // change to the workbook's write time sends Load back to Excel.
                string currentStamp = System.IO.File.GetLastWriteTimeUtc(srcXlsxPath).Ticks.ToString();
                if (cachedStamp != currentStamp) { return false; }
                // The whole body is passed on, and LoadTsvBody skips the header line itself.
                return LoadTsvBody(body);
            }
            catch
            {
                // Any error makes the caller fall back to reading Excel.
                return false;
            }
        }

        private void TrySaveCache(string srcXlsxPath, string cachePath)
        {
            try
            {
                string stamp = System.IO.File.GetLastWriteTimeUtc(srcXlsxPath).Ticks.ToString();
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                // Header layout: prefix, source path, tab, UTC ticks, in the form TryLoadCache
                // expects.
                sb.Append(CacheHeaderPrefix).Append(srcXlsxPath).Append('\t').Append(stamp).Append("\r\n");
                foreach (var data in _ConfigData)
                {
                    // Sanitize keeps tabs and newlines in cell text from breaking the TSV columns and
                    // rows when it is read back.
                    sb.Append(Sanitize(data.ProcessKey)).Append('\t')
                      .Append(Sanitize(data.Memo)).Append('\t')
                      .Append(Sanitize(data.KeyWord)).Append('\t')
                      .Append(data.一致率.ToString()).Append('\t')
                      .Append(Sanitize(data.Cmd)).Append('\t')
                      .Append(Sanitize(data.Tag)).Append('\t')
                      .Append(data.PosNo.ToString())
                      .Append("\r\n");
                }
                MyFileIO.OutputFile(cachePath, sb.ToString(), true, "shift_jis");
            }
            catch
            {
                // キャッシュは速度向上のための補助機能なので、失敗しても黙殺
            }
        }

        // タブや改行はTSVの区切りを壊すので空白に置換
        private static string Sanitize(string? s)
        {
            // Both null and empty give "", so callers can Trim the result without a null check.
            if (string.IsNullOrEmpty(s)) { return ""; }
            // For example, "a\tb\r\nc" becomes "a b  c"; each character is replaced on its own, so
            // "\r\n" turns into two spaces.
            return s.Replace('\t', ' ').Replace('\r', ' ').Replace('\n', ' ');
        }

        //AppKeyと紐づく実行項目を返す
        public List<ConfigData>? GetTheAppConfig(string appFullPath)
        {
            // A null path gives null rather than an empty list.
            if (appFullPath == null) { return null; }
            //対象アプリの定義を取り出す
            var items = _ConfigData.Where(x => !string.IsNullOrEmpty(x.ProcessKey) && appFullPath.ToUpper().Contains(x.ProcessKey.ToUpper())).ToList();
            // The shared rows with an empty key are used only when no application-specific row
            // matched; the result can still be empty.
            if (items.Count == 0)
            {
                //対象アプリなしだとProcessKeyが空の共通定義を使う
                items = _ConfigData.Where(x => string.IsNullOrEmpty(x.ProcessKey)).ToList();
            }
            return items;
        }

        //==================================================================================
        //読み込んだ設定データ
        //==================================================================================
        private List<ConfigData> _ConfigData = new List<ConfigData>();
    }
}
