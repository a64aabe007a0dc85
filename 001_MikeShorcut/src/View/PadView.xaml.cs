/*
 * A search palette window that shows a button for each row whose Memo or Tag contains the search
 * text, and passes the clicked row to SelectedAct. The Closing handler always cancels the close
 * and invokes CancelAct, so the window stays alive. A click therefore runs SelectedAct and then
 * CancelAct, and Enter or Escape run CancelAct alone. While the window is visible, a 60 ms timer
 * polls Escape and Shift. Holding Shift switches a red blinking listening bar on and reports each
 * change through ListeningChangedAct; SetRecognition shows recognised text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using MikeShorcut.Class;

namespace MikeShorcut.View
{
    public partial class PadView : Window
    {
        /// <summary>
        /// Invoked with the row behind the clicked button.
        /// </summary>
        internal Action<ConfigData>? SelectedAct { get; set; }
        /// <summary>
        /// Invoked on every close attempt, including those that follow a selection.
        /// </summary>
        internal Action? CancelAct { get; set; }

        // Shiftを押している間=音声入力中、離すと停止。WM_KEYDOWNは自動リピートで暗転が詰まるので
        // GetAsyncKeyState のポーリングで検出し、離した途端に止める。
        private const int VK_SHIFT = 0x10;
        private const int VK_ESCAPE = 0x1B; // Escでパレットを閉じる

        /// <summary>
        /// The Win32 call sets the high bit (0x8000) of its result while the key is down, whatever
        /// window has focus.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern short GetAsyncKeyState(int vKey);

        /// <summary>
        /// Receives true when Shift goes down and false when it is released or the palette is
        /// hidden while listening.
        /// </summary>
        internal Action<bool>? ListeningChangedAct { get; set; }

        /// <summary>
        /// Created on the first show and reused afterwards; _Listening holds the last Shift state
        /// reported.
        /// </summary>
        private DispatcherTimer? _ShiftPoll;
        private bool _Listening;
        internal void ClearSearchTB()
        {
            SearchTB.Text = "";
        }

        internal PadView()
        {
            InitializeComponent();
            Closing += (s, e) =>
            {
                CancelAct?.Invoke();
                // Cancelling keeps the window from closing, so Close only triggers CancelAct and
                // the same instance can be shown again.
                e.Cancel = true;
            };
            MouseEnter += (s, e) => { SearchTB.Focus(); };
            // Polling runs only while the palette is visible, and hiding stops any listening that
            // is in progress.
            IsVisibleChanged += (s, e) =>
            {
                if (IsVisible) { StartShiftPoll(); } else { StopShiftPoll(); }
            };
        }

        private void StartShiftPoll()
        {
            // The bar is reset to idle on every show, before the first tick reads Shift.
            SetListeningUi(false);
            if (_ShiftPoll == null)
            {
                _ShiftPoll = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(60) };
                _ShiftPoll.Tick += (s, e) =>
                {
                    // Escape is checked before Shift, and the handler returns without reading
                    // Shift on that tick.
                    if ((GetAsyncKeyState(VK_ESCAPE) & 0x8000) != 0)
                    {
                        // Escでパレットを閉じる
                        Close();
                        return;
                    }
                    bool now = (GetAsyncKeyState(VK_SHIFT) & 0x8000) != 0;
                    // State is tracked by edges: holding Shift across many ticks gives one true
                    // call when pressed and one false call when released.
                    if (now != _Listening)
                    {
                        _Listening = now;
                        SetListeningUi(now);
                        ListeningChangedAct?.Invoke(now);
                    }
                };
            }
            _ShiftPoll.Start();
        }

        private void StopShiftPoll()
        {
            _ShiftPoll?.Stop();
            // False is reported only if listening was on, so hiding without Shift held sends no
            // extra callback.
            if (_Listening)
            {
                _Listening = false;
                ListeningChangedAct?.Invoke(false);
            }
            SetListeningUi(false);
        }

        // Shift押下中は赤い「入力中」バーに切り替え、離すと元の見た目に戻す。点滅で入っていることが目で分かる
        private void SetListeningUi(bool listening)
        {
            if (listening)
            {
                ListeningBar.Background = new SolidColorBrush(Color.FromRgb(0xD3, 0x2F, 0x2F));
                ListenText.Text = "🎤 Listening…（Shiftを離すと停止）";
                ListenDot.Visibility = Visibility.Visible;
                // Opacity goes from 1 to 0.2 over 600 ms and back again without end, so each blink
                // lasts 1.2 s.
                var blink = new System.Windows.Media.Animation.DoubleAnimation(1, 0.2, new Duration(TimeSpan.FromMilliseconds(600)))
                {
                    AutoReverse = true,
                    RepeatBehavior = System.Windows.Media.Animation.RepeatBehavior.Forever
                };
                ListenDot.BeginAnimation(OpacityProperty, blink);
            }
            else
            {
                // Passing null removes the running animation; without it the Opacity assignment
                // below would be overridden.
                ListenDot.BeginAnimation(OpacityProperty, null);
                ListenDot.Opacity = 1;
                ListenDot.Visibility = Visibility.Collapsed;
                ListeningBar.Background = new SolidColorBrush(Color.FromRgb(0x55, 0x55, 0x55));
                ListenText.Text = "🎤 Shift長押しで音声入力";
            }
        }

        List<ConfigData>? _Datas = null;
        internal void SetDatas(List<ConfigData> datas)
        {
            // A null list is ignored and the previous rows stay.
            if (datas == null) { return; }
            _Datas = datas;
            SetButton();
        }

        void SetButton(string filterStr = "")
        {
            // The buttons are rebuilt from scratch on every call.
            PadSP.Children.Clear();
            if (_Datas == null) { return; }
            // Filter and fields are both upper-cased, so "sa" matches Memo "Save"; an empty filter
            // shows every row.
            filterStr = filterStr.ToUpper();
            foreach (var data in _Datas)
            {
                if (string.IsNullOrEmpty(filterStr) ||
                    data.Memo.ToUpper().Contains(filterStr) || data.Tag.ToUpper().Contains(filterStr))
                {
                    var addBtn = new Button();
                    addBtn.Content = data.Memo;
                    addBtn.Click += Btn_Click;
                    // The KeyWord is shown only as a tooltip; it is not part of the filter.
                    addBtn.ToolTip = data.KeyWord;
                    PadSP.Children.Add(addBtn);
                }
            }
        }

        internal void SetFucus()
        {
            SearchTB.Focus();
        }

        // 音声入力が拾った文字をパレット上に常時表示する（無反応に見えないように）
        internal void SetRecognition(string text)
        {
            // Empty text shows a waiting placeholder, so the palette never shows a blank line.
            RecogText.Text = string.IsNullOrEmpty(text) ? "発話待ち…" : text;
        }

        // ボタン押下
        void Btn_Click(object sender, RoutedEventArgs e)
        {
            if (sender is not Button btn) { return; }
            // The row is found again from the button caption, so with duplicate Memo values the
            // first row wins.
            var data = _Datas?.FirstOrDefault(x => x.Memo == btn.Content.ToString());
            if (data != null)
            {
                SelectedAct?.Invoke(data);
                Close();
            }
        }

        private void SearchTB_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_Datas == null) { return; }
            string filter = SearchTB.Text;
            SetButton(filter);
        }

        private void SearchTB_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Enterで閉じる
            if (e.Key == Key.Enter)
            {
                // Enter selects nothing; it goes through Closing and runs CancelAct.
                Close();
            }
        }
    }
}
