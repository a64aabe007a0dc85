/*
 * Bindable application settings: the config path, the wait time, whether the palette is shown, the
 * three modifier flags, the keys for four actions and the microphone name. Each setter goes
 * through SetProperty from MyViewModelBase, so bound views see the change. The defaults are set on
 * the backing fields and apply until something assigns the properties.
 */
using MyWpfLib.Base;

namespace MikeShorcut.ViewModel
{
    /// <summary>
    /// Holds values only; loading and saving the settings happens elsewhere.
    /// </summary>
    public class ConfigViewModel : MyViewModelBase
    {
        // 読み込む設定ファイルのPath
        private string _ConfigPath = "";
        /// <summary>
        /// Path of the .xlsx or .tsv file that ConfigMaster.Load reads; empty by default.
        /// </summary>
        public string ConfigPath
        {
            get
            {
                return _ConfigPath;
            }
            set
            {
                SetProperty(ref _ConfigPath, value);
            }
        }

        // 待機時間[秒]
        private int _WaitSec = 5;
        /// <summary>
        /// Measured in seconds, defaulting to 5.
        /// </summary>
        public int WaitSec
        {
            get
            {
                return _WaitSec;
            }
            set
            {
                SetProperty(ref _WaitSec, value);
            }
        }

        // 実行パレットを表示するか
        private bool _ShowPad = true;
        /// <summary>
        /// Defaults to true.
        /// </summary>
        public bool ShowPad
        {
            get
            {
                return _ShowPad;
            }
            set
            {
                SetProperty(ref _ShowPad, value);
            }
        }

        // 実行パレットを表示する修飾キー
        private bool _ModCtrl = true;
        /// <summary>
        /// Ctrl, Shift and Alt each default to true, so all three are selected until changed.
        /// </summary>
        public bool ModCtrl
        {
            get
            {
                return _ModCtrl;
            }
            set
            {
                SetProperty(ref _ModCtrl, value);
            }
        }

        private bool _ModShift = true;
        public bool ModShift
        {
            get
            {
                return _ModShift;
            }
            set
            {
                SetProperty(ref _ModShift, value);
            }
        }

        private bool _ModAlt = true;
        public bool ModAlt
        {
            get
            {
                return _ModAlt;
            }
            set
            {
                SetProperty(ref _ModAlt, value);
            }
        }

        // 実行 パレットを表示するキー
        private string _KeyCurrentPad = "Z";
        /// <summary>
        /// Key letter stored as a string, defaulting to "Z".
        /// </summary>
        public string KeyCurrentPad
        {
            get
            {
                return _KeyCurrentPad;
            }
            set
            {
                SetProperty(ref _KeyCurrentPad, value);
            }
        }

        private string _KeyGenericPad = "A";
        /// <summary>
        /// Key letter stored as a string, defaulting to "A".
        /// </summary>
        public string KeyGenericPad
        {
            get
            {
                return _KeyGenericPad;
            }
            set
            {
                SetProperty(ref _KeyGenericPad, value);
            }
        }

        private string _KeyOpenConfig = "C";
        /// <summary>
        /// Key letter stored as a string, defaulting to "C".
        /// </summary>
        public string KeyOpenConfig
        {
            get
            {
                return _KeyOpenConfig;
            }
            set
            {
                SetProperty(ref _KeyOpenConfig, value);
            }
        }

        private string _KeySettings = "S";
        /// <summary>
        /// Key letter stored as a string, defaulting to "S".
        /// </summary>
        public string KeySettings
        {
            get
            {
                return _KeySettings;
            }
            set
            {
                SetProperty(ref _KeySettings, value);
            }
        }

        // 音声入力に使うマイク
        private string _MicDevice = "";
        /// <summary>
        /// Name of the microphone used for voice input; empty by default.
        /// </summary>
        public string MicDevice
        {
            get
            {
                return _MicDevice;
            }
            set
            {
                SetProperty(ref _MicDevice, value);
            }
        }
    }
}
