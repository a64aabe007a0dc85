/*
 * A tabbed palette that groups the given rows by Tag, with an empty Tag placed under "Default".
 * Each tab holds a grid of 5 columns by 3 rows, where PosNo puts a button at tens digit = row and
 * ones digit = column. Clicking a button passes its row to SelectedAct and closes the window, and
 * each close invokes CancelAct. Double-clicking the extension area runs the callback supplied to
 * SetDatas.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MikeShorcut.Class;
using Button = System.Windows.Controls.Button;
using Grid = System.Windows.Controls.Grid;

namespace MikeShorcut.View
{
    public partial class PadView2 : Window
    {
        internal Action<ConfigData>? SelectedAct { get; set; }
        internal Action? CancelAct { get; set; }
        /// <summary>
        /// Holds one TabItem per distinct tag name, in the order the tags first appear.
        /// </summary>
        List<TabItem> _tabItems = new List<TabItem>();
        /// <summary>
        /// Supplied by SetDatas and run on a double-click in the extension area.
        /// </summary>
        private Action? _TimeUpExtensionAct;

        internal PadView2()
        {
            InitializeComponent();
            Closing += (s, e) =>
            {
                // Runs on every close, including the close that follows a button click.
                CancelAct?.Invoke();
            }; 
        }

        List<ConfigData>? _Datas = null;
        internal void SetDatas(List<ConfigData> datas, Action? timeUpExtensionAct)
        {
            if (datas == null) { return; }
            _TimeUpExtensionAct = timeUpExtensionAct;
            _Datas = datas;
            // Records which tag names already have a tab, so each tag gets one grid.
            Dictionary<string, List<int>> tabPosList = new Dictionary<string, List<int>>();
            foreach (var data in datas)
            {
                string tabName = data.Tag;
                if (string.IsNullOrEmpty(data.Tag)) { tabName = "Default"; }
                if (!tabPosList.ContainsKey(tabName))
                {
                    tabPosList.Add(tabName, new List<int>());
                    _tabItems.Add(new TabItem
                    {
                        Header = tabName,
                        Content = MakeGridPlate()
                    });
                }
                // The tab is found again by its header text, which equals the tag name or
                // "Default".
                var tabItem = _tabItems.FirstOrDefault(x => x.Header.ToString() == tabName);
                if (tabItem == null) { continue; }
                if (tabItem.Content is not Grid posGrid) { continue; }

                var addBtn = new Button();
                addBtn.Content = data.Memo;
                addBtn.FontSize = 12;
                addBtn.Click += Btn_Click;
                // 位置指定(十の位=行、一の位=列)
                if (0 < data.PosNo)
                {
                    // For example, PosNo 12 gives row 1 and column 2; PosNo 0 sets nothing, so the
                    // button stays in the grid's default cell at row 0, column 0.
                    Grid.SetRow(addBtn, data.PosNo / 10);
                    Grid.SetColumn(addBtn, data.PosNo % 10);
                }
                posGrid.Children.Add(addBtn);
            }
            BtnTab.DataContext = _tabItems;
        }

        Grid MakeGridPlate()
        {
            // A fixed 300x150 size split into 5 equal columns and 3 equal rows makes each cell
            // 60x50.
            Grid grid = new Grid { Width = 300, Height = 150 };
            for (int j = 0; j < 5; j++)
            {
                // 5列
                grid.ColumnDefinitions.Add(new ColumnDefinition());
            }
            for (int j = 0; j < 3; j++)
            {
                // 3行
                grid.RowDefinitions.Add(new RowDefinition());
            }
            return grid;
        }
        // ボタン押下
        void Btn_Click(object sender, RoutedEventArgs e)
        {
            if (sender is not Button btn) { return; }
            // The row is found from the button caption, so with duplicate Memo values the first
            // row is the one selected.
            var data = _Datas?.FirstOrDefault(x => x.Memo == btn.Content.ToString());
            if (data != null)
            {
                SelectedAct?.Invoke(data);
                Close();
            }
        }

        private void EextensionArea_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            _TimeUpExtensionAct?.Invoke();
        }
    }
}
