/*
 * Polls one file's last write time on a timer and runs a callback when the time differs from the
 * stored baseline. The constructor records the baseline and starts the timer. Each tick compares
 * the times, moves the baseline to the new time and invokes the action. The doIng flag stops
 * overlapping ticks from running the check twice.
 */
using System;
using System.Threading;
using System.Timers;

namespace MyLib.Class
{
    public class MyFileWatchClass
    {
        #region フィールド
        ///<summary>フルパス</summary>
        string _FullPath;

        ///<summary>監視開始時点での最終更新日</summary>
        DateTime? _FirstLastWriteTime;

        ///<summary>更新検知時実施メソッド</summary>
        Action _ChangeAct;

        ///<summary>処理中か</summary>
        bool doIng = false;
        #endregion

        #region プロパティ
        ///<summary>更新時チェック用タイマー</summary>
        System.Timers.Timer _Timer = new System.Timers.Timer();
        #endregion


        #region コンストラクタ
        public MyFileWatchClass(string fullPath, Action act, int second = 1)
        {
            _FullPath = fullPath;
            _ChangeAct = act;

            // second must be positive; the timer rejects an interval of zero or less.
            _Timer.Interval = second * 1000; //タイマー間隔は指定秒
            _Timer.Elapsed += _Timer_Elapsed; //タイマーが経過したときの処理をセット
            _Timer.Start(); //タイマー開始

            _FirstLastWriteTime = Func.MyFile.GetLastWriteTime(fullPath);
        }
        #endregion


        void _Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Elapsed runs on thread-pool threads; the lock lets one tick at a time take the flag.
            lock (_Timer)
            {
                if (doIng) return;

                doIng = true;
            }

            //基準が無い場合実施しない
            if (_FirstLastWriteTime == null) { doIng = false; return; }

            //現在の最終更新日
            var lastDt = Func.MyFile.GetLastWriteTime(_FullPath);

            //存在しない場合は実施しない
            if (lastDt == null) { doIng = false; return; }

            //基準と違っている場合処理を実施
            if (_FirstLastWriteTime != lastDt)
            {
                //基準を最新へ
                _FirstLastWriteTime = lastDt;

                //処理実施
                _ChangeAct.Invoke();
            }

            // The flag is cleared only after the action returns, so ticks during a long action are
            // skipped, not queued.
            doIng = false;
        }
    }
}
