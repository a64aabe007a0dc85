/*
 * Reads the saved settings from setting.xml into the view model and loads the command table
 * through ConfigMaster. Once the window has a native handle, it registers four global hotkeys that
 * share one modifier set. WndProc turns each hotkey into one of four actions: show the per-app
 * palette, show the common palette, open the configuration file through the shell, or bring this
 * window back. Choosing a row in either palette hides the palette, returns focus to the window
 * that was in front when it opened, and types the row's Cmd there. In the per-app palette, voice
 * is recorded into memory while listening is on, recognized against the shown rows' keywords, and
 * the row runs when confidence reaches its 一致率; a near miss that is then picked by hand lowers
 * that rate.
 */
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Speech.Recognition;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using MikeShorcut.Class;
using MikeShorcut.ViewModel;
using MyLib.Func;
using MyWpfLib.Func;
using NAudio;
using NAudio.Wave;

namespace MikeShorcut.View
{
    /// <summary>
    /// 設定画面。起動時に設定と設定ファイルを読み、ホットキーを登録して、パレットからの実行を受け持つ
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Win32
        /// <summary>
        /// The id given to RegisterHotKey comes back in wParam of this message.
        /// </summary>
        private const int WM_HOTKEY = 0x0312;
        /// <summary>
        /// Modifier flags for RegisterHotKey, OR-ed together from three boolean settings in
        /// RegisterHotKeys.
        /// </summary>
        private const uint MOD_ALT = 0x1, MOD_CONTROL = 0x2, MOD_SHIFT = 0x4;

        [DllImport("user32.dll")]
        private static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);

        [DllImport("user32.dll")]
        private static extern bool UnregisterHotKey(IntPtr hWnd, int id);

        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint processId);
        #endregion

        // ホットキーのID
        private const int HK_CURRENT_PAD = 0, HK_GENERIC_PAD = 1, HK_OPEN_CONFIG = 2, HK_SETTINGS = 3;

        /// <summary>
        /// setting.xml sits in the program folder; it is read in the constructor and rewritten by
        /// Apply_Click.
        /// </summary>
        private static readonly string _SettingPath = Path.Combine(ConstaData.ConfigDir, "setting.xml");

        /// <summary>
        /// Not readonly because it is passed by ref to DeserializeFromFile, which can replace the
        /// instance; DataContext is set only after that call so bindings see the loaded object.
        /// </summary>
        private ConfigViewModel _VM = new ConfigViewModel();
        private readonly ConfigMaster _Config = new ConfigMaster();
        /// <summary>
        /// Native handle set in SourceInitialized; hotkeys are registered against it, so
        /// RegisterHotKeys must not run before then.
        /// </summary>
        private IntPtr _Hwnd;
        /// <summary>パレットを出した時に前面だったウィンドウ（Cmdの送り先）</summary>
        private IntPtr _TargetWnd;
        /// <summary>アプリ別パレット（1つを使い回す）と表示中の行</summary>
        private PadView? _Pad;
        /// <summary>
        /// Rows shown in the per-app palette, kept so Recognize can build its grammar and map the
        /// recognized text back to a row.
        /// </summary>
        private List<ConfigData> _PadDatas = new List<ConfigData>();
        /// <summary>一致率に届かず実行しなかった音声認識の行と信頼度</summary>
        private (ConfigData Data, double Confidence)? _Missed;
        /// <summary>
        /// Recorder currently running, or null; set only after StartRecording succeeds and cleared
        /// when listening stops.
        /// </summary>
        private WaveIn? _WaveIn;

        /// <summary>
        /// Order matters here: settings are read before DataContext is set and before ConfigMaster
        /// loads the path they name, and hotkey registration waits for SourceInitialized because
        /// RegisterHotKey needs a window handle.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            MyXml.DeserializeFromFile(ref _VM, _SettingPath);
            DataContext = _VM;
            _Config.Load(_VM.ConfigPath, silent: true);
            SourceInitialized += (s, e) =>
            {
                _Hwnd = new WindowInteropHelper(this).Handle;
                // Hooking WndProc is what lets this window receive the hotkey messages.
                HwndSource.FromHwnd(_Hwnd).AddHook(WndProc);
                RegisterHotKeys();
            };
        }

        /// <summary>
        /// Saves the settings, reloads the configuration from the possibly changed path, and
        /// re-registers the hotkeys so new keys or modifiers take effect at once.
        /// </summary>
        private void Apply_Click(object sender, RoutedEventArgs e)
        {
            MyXml.SerializeToFile(_VM, _SettingPath, true);
            _Config.Load(_VM.ConfigPath);
            RegisterHotKeys();
        }

        private void RegisterHotKeys()
        {
            // All four hotkeys share this mask; for example, Ctrl and Shift on gives 0x2 | 0x4 =
            // 0x6.
            uint mod = (_VM.ModCtrl ? MOD_CONTROL : 0) | (_VM.ModShift ? MOD_SHIFT : 0) | (_VM.ModAlt ? MOD_ALT : 0);
            var keys = new[] { _VM.KeyCurrentPad, _VM.KeyGenericPad, _VM.KeyOpenConfig, _VM.KeySettings };
            // The loop index is the hotkey id, so the order of keys must match HK_CURRENT_PAD
            // through HK_SETTINGS, which WndProc compares against wParam.
            for (int id = 0; id < keys.Length; id++)
            {
                // Each id is unregistered first, so re-registering after Apply_Click drops the old
                // key combination.
                UnregisterHotKey(_Hwnd, id);
                // Key names are parsed case-insensitively as WPF Key values ("F9" or "f9") and
                // converted to virtual-key codes; an unknown name and a failed registration both
                // lead to the error box, one per key.
                if (Enum.TryParse(keys[id], true, out Key key) && RegisterHotKey(_Hwnd, id, mod, (uint)KeyInterop.VirtualKeyFromKey(key))) { continue; }
                MyMsgBox.ErrOK(ConstaData.TitleName, $"ホットキー登録失敗：{keys[id]}");
            }
        }

        /// <summary>
        /// Messages other than WM_HOTKEY are left unhandled so WPF processes them normally.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg != WM_HOTKEY) { return IntPtr.Zero; }
            handled = true;
            switch (wParam.ToInt32())
            {
                case HK_CURRENT_PAD:
                    ShowCurrentPad();
                    break;
                case HK_GENERIC_PAD:
                    ShowGenericPad();
                    break;
                case HK_OPEN_CONFIG:
                    // The existence check turns a missing path into a message instead of an
                    // exception from Process.Start; an existing file opens in its associated
                    // program through the shell.
                    if (!File.Exists(_VM.ConfigPath))
                    {
                        MyMsgBox.ErrOK(ConstaData.TitleName, $"存在しません。\r\n{_VM.ConfigPath}");
                        break;
                    }
                    Process.Start(new ProcessStartInfo(_VM.ConfigPath) { UseShellExecute = true });
                    break;
                case HK_SETTINGS:
                    // Show, restore and activate bring the settings window back even if it was
                    // hidden or minimized.
                    Show();
                    WindowState = WindowState.Normal;
                    Activate();
                    break;
            }
            return IntPtr.Zero;
        }

        // 前面のアプリ用のパレットを出す
        private void ShowCurrentPad()
        {
            if (!_VM.ShowPad) { return; }
            // The foreground window is captured before the palette appears, because showing the
            // palette makes the palette itself the foreground window.
            _TargetWnd = GetForegroundWindow();
            // GetExePath gives null when the process cannot be inspected; the tests show
            // GetTheAppConfig returns null for a null path, and the next line treats that as
            // nothing to show.
            var datas = _Config.GetTheAppConfig(GetExePath(_TargetWnd)!);
            if (datas == null) { return; }
            // The per-app palette is created and wired only once; later calls just refill it.
            if (_Pad == null)
            {
                var pad = new PadView();
                // 閉じる操作は常にキャンセルされるので、隠して使い回す
                pad.CancelAct = () => pad.Hide();
                pad.SelectedAct = data =>
                {
                    // 一致率に届かなかった候補をボタンで選んだら、その信頼度で効くように一致率を下げる
                    if (_Missed?.Data == data)
                    {
                        // Confidence is below 一致率 here, so the delta is negative: rate 0.8 and
                        // confidence 0.65 give -0.15, and the tests show the adjusted rate is
                        // clamped into 0..1.
                        _Config.AdjustRate(data.ProcessKey, data.KeyWord, _Missed.Value.Confidence - data.一致率);
                    }
                    Run(data, pad);
                };
                // Turning listening on starts a new recording; turning it off stops the recorder,
                // whose RecordingStopped handler then leads to Recognize.
                pad.ListeningChangedAct = listening =>
                {
                    if (listening) { StartListening(); return; }
                    _WaveIn?.StopRecording();
                    // Clearing the field means a repeated stop does nothing until StartListening
                    // sets a new recorder.
                    _WaveIn = null;
                };
                _Pad = pad;
            }
            _PadDatas = datas;
            // Reset on each showing so a miss from an earlier list cannot adjust a rate in the new
            // one.
            _Missed = null;
            // The search box and recognition text are cleared before the new rows are shown, and
            // focus is set last, after the palette is visible.
            _Pad.ClearSearchTB();
            _Pad.SetDatas(datas);
            _Pad.SetRecognition("");
            _Pad.Show();
            _Pad.SetFucus();
        }

        /// <summary>
        /// Maps the window to its process id and then to the main module's full path; any failure
        /// on the way returns null rather than throwing.
        /// </summary>
        private static string? GetExePath(IntPtr hWnd)
        {
            GetWindowThreadProcessId(hWnd, out uint pid);
            try
            {
                return Process.GetProcessById((int)pid).MainModule?.FileName;
            }
            catch
            {
                // 権限などでパスが取れないアプリ
                return null;
            }
        }

        // 共通パレットを出す。WaitSec秒で閉じ、灰色の帯のダブルクリックで数え直す
        private void ShowGenericPad()
        {
            if (!_VM.ShowPad) { return; }
            _TargetWnd = GetForegroundWindow();
            // Unlike the per-app palette, a new common palette is created on each hotkey press,
            // and its timer closes it rather than hiding it.
            var pad = new PadView2();
            var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(_VM.WaitSec) };
            timer.Tick += (s, e) => pad.Close();
            // Cancelling stops the countdown so the timer no longer fires for this palette.
            pad.CancelAct = timer.Stop;
            pad.SelectedAct = data => Run(data, pad);
            // Per the tests, an empty path selects the common rows; the callback restarts the full
            // WaitSec interval by stopping and starting the timer.
            pad.SetDatas(_Config.GetTheAppConfig("")!, () => { timer.Stop(); timer.Start(); });
            pad.Show();
            timer.Start();
        }

        // パレットを隠し、元のウィンドウを前面に戻してCmdをキー入力(SendKeys記法)で送る
        private void Run(ConfigData data, Window pad)
        {
            // The palette is hidden and the saved window brought to front first, so the keys from
            // SendWait land there; "^s" sends Ctrl+S and "%{F4}" sends Alt+F4.
            pad.Hide();
            SetForegroundWindow(_TargetWnd);
            System.Windows.Forms.SendKeys.SendWait(data.Cmd);
        }

        // Shift押下で録音開始（16kHz 16bit モノラル）。止まったら認識へ
        private void StartListening()
        {
            // Picks the input device whose product name equals MicDevice; if none matches,
            // FirstOrDefault yields 0, the first device.
            int device = Enumerable.Range(0, WaveIn.DeviceCount).FirstOrDefault(i => WaveIn.GetCapabilities(i).ProductName == _VM.MicDevice);
            var rec = new MemoryStream();
            var waveIn = new WaveIn { DeviceNumber = device, WaveFormat = new WaveFormat(16000, 16, 1) };
            // The WAV writer wraps the memory stream so the recording can later be fed to the
            // recognizer as a wave stream.
            var writer = new WaveFileWriter(rec, waveIn.WaveFormat);
            waveIn.DataAvailable += (s, e) => writer.Write(e.Buffer, 0, e.BytesRecorded);
            // The end of recording is handled on the UI thread through the Dispatcher, where the
            // writer and device are disposed before the stream is rewound and passed to Recognize.
            waveIn.RecordingStopped += (s, e) => Dispatcher.InvokeAsync(() =>
            {
                writer.Dispose();
                waveIn.Dispose();
                rec.Position = 0;
                Recognize(rec);
            });
            try
            {
                waveIn.StartRecording();
                // Set only after StartRecording succeeds, so a failed start leaves _WaveIn null
                // and the error text appears in the palette instead.
                _WaveIn = waveIn;
            }
            catch (MmException ex)
            {
                // マイクがない等
                _Pad?.SetRecognition(ex.Message);
            }
        }

        // 表示中の行のKeyWordから聞き取り、一致率以上なら実行
        private void Recognize(Stream rec)
        {
            // Skipped when the palette was hidden while recording.
            if (_Pad == null || !_Pad.IsVisible) { return; }
            _Missed = null;
            // The grammar is built only from the distinct non-empty keywords of the shown rows, so
            // no other words can be recognized; with none, no engine is created and result stays
            // null.
            var keyWords = _PadDatas.Select(x => x.KeyWord).Where(x => x != "").Distinct().ToArray();
            RecognitionResult? result = null;
            if (0 < keyWords.Length)
            {
                using var engine = new SpeechRecognitionEngine();
                engine.LoadGrammar(new Grammar(new GrammarBuilder(new Choices(keyWords))));
                engine.SetInputToWaveStream(rec);
                // Recognize returns null when nothing matched the grammar, which leaves the
                // recognition text empty and returns on the next check.
                result = engine.Recognize();
            }
            _Pad.SetRecognition(result?.Text ?? "");
            if (result == null) { return; }
            // Several rows can share a keyword, and First picks the earliest shown one; the text
            // comes from these same keywords.
            var data = _PadDatas.First(x => x.KeyWord == result.Text);
            // For a row with rate 0.8, confidence 0.85 runs it at once, while 0.7 only stores the
            // miss, which SelectedAct uses if that row is then picked by hand.
            if (data.一致率 <= result.Confidence)
            {
                Run(data, _Pad);
            }
            else
            {
                _Missed = (data, result.Confidence);
            }
        }
    }
}
