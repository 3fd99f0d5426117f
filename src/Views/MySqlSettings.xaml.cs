using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using ZenrarenControlComponentLib.Template;
using ZenrarenDatabaseEntityFunction.Common;

namespace DraneTix.Views
{
    /// <summary>
    /// 启动后显示的窗口：数据库目录与状态，打开维护工具，回到服务窗口
    /// </summary>
    public partial class MySqlSettings : WindowBase
    {
        public MySqlSettings()
        {
            InitializeComponent();
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            lbDBPath.Content = "数据库目录：" + MySqlDataBaseHelper.DataFolder;
            bool running = MySqlDataBaseHelper.CheckMySqlRunStatus();
            lbDBStatus.Content = running ? "数据库状态：运行中" : "数据库状态：未运行";
            lbDBStatus.Foreground = running ? Brushes.Green : Brushes.Red;
        }

        /// <summary>
        /// Closing only hides the window, so the settings and the maintenance tools can be shown
        /// again; Hidden, not Collapsed, so a second launch still brings it forward.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            Visibility = Visibility.Hidden;
            e.Cancel = true;
        }

        private void btnMaintain_Click(object sender, RoutedEventArgs e)
        {
            new MaintainTools { Owner = this }.ShowDialog();
        }

        private void btnService_Click(object sender, RoutedEventArgs e)
        {
            if (Owner != null)
            {
                Owner.Visibility = Visibility.Visible;
                Owner.Activate();
            }
        }
    }
}
