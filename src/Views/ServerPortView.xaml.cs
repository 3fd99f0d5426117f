/*
 * Lets the user view and change the local server port. On load, the box shows the stored port, or
 * a default for the current edition when none is stored. On confirm, the value is range-checked,
 * rejected if MySqlDataBaseHelper.CheckPort reports it taken, and saved through EfConstantHelper.
 * The user may then restart, which launches the edition's executable and exits this process. The
 * two handlers share only the port box and the stored setting.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using ZenrarenDatabaseEntityFunction.Common;
using ZenrarenDatabaseEntityFunction.VersionManager;
using ZenrarenControlComponentLib.Windows.Public;
using ZenrarenDatabaseEntityFunction.BLL.SystemManagement;
using ZenrarenMemProLocalServerLib.StaticVariables;

namespace DraneTix.Views
{
    /// <summary>
    /// ServerPortView.xaml 的交互逻辑
    /// </summary>
    public partial class ServerPortView : ZenrarenControlComponentLib.Template.WindowBase
    {
        public ServerPortView()
        {
            InitializeComponent();
        }

        private void btnConfirm_Click(object sender, RoutedEventArgs e)
        { 
            decimal port = tzxTxbPort.InputValue;
            // Both bounds are exclusive, so 1000 and 65535 are rejected and 1001 through 65534 are
            // accepted. The value is decimal, so a fraction such as 1500.5 is rejected as well.
            if (port >= 65535 || port <= 1000 || port != decimal.Truncate(port))
            {
                Window msg = new MessageAlert(MessageAlertType.AlertInfo, "系统提示", "请输入大于1000，小于65535的整数值");
                msg.Owner = this;
                msg.ShowDialog();
                return;
            }

            // A true result from CheckPort means the port is occupied. The text is selected and
            // focused so the user can type over it directly.
            if (MySqlDataBaseHelper.CheckPort(port.ToString()))
            {
                Window msg = new MessageAlert(MessageAlertType.AlertInfo, "系统提示", "该端口已经被占用,请更换一个端口");
                msg.Owner = this;
                msg.ShowDialog();
                tzxTxbPort.SelectAll();
                tzxTxbPort.Focus();
                return ;
            }

            // The port is saved before the restart question is asked, so it stays stored even if
            // the user declines. It only takes effect once the service restarts.
            EfConstantHelper.SetServerPort(port.ToString());
            MessageAlert alert = new MessageAlert(MessageAlertType.Confirm, "系统提示", "设置端口成功，重启本地服务后生效，是否立即重启服务？") { Owner = this };
            alert.ShowDialog();
            if (alert.YesBtnSelected)
            {
                // This default covers editions the switch does not list, such as HYLocalShop.
                string path = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "瀚银Server程序.exe");
                switch (PublicVariables.VersionManage.CurrentSoftVersion)
                {
                    case SoftVersionType.HYLocal://集团版
                        path = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "瀚银Server程序.exe");
                        break;
                    case SoftVersionType.ZHLocal:
                        path = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "掌慧会员服务程序.exe");
                        break;
                    case SoftVersionType.JCLocal:
                        path = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "智惠会员.exe");
                        break;
                    case SoftVersionType.FWYLocal:
                        path = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "收款宝.exe");
                        break;
                }
                // If the edition's executable is missing, the path falls back to the same default
                // file.
                if (!System.IO.File.Exists(path))
                {
                    path = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "瀚银Server程序.exe");
                }
                // The new process is started before Environment.Exit(0) ends this one, so the
                // handler never returns after a restart.
                System.Diagnostics.Process.Start(path);
                System.Environment.Exit(0);
            }

        }

        private void btnCancle_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Loaded_Handler(object sender, RoutedEventArgs e)
        {
            // An empty stored value is replaced by a per-edition default: 1428 for HYLocal and
            // HYLocalShop, 1429 for ZHLocal, 1430 for JCLocal, 1431 for FWYLocal. Any other
            // edition shows the stored value even if empty. A default shown here is not saved
            // until Confirm passes validation.
            string port = EfConstantHelper.GetServerPort();
            switch (PublicVariables.VersionManage.CurrentSoftVersion)
            {
                case SoftVersionType.HYLocal:
                case SoftVersionType.HYLocalShop:
                    if (string.IsNullOrEmpty(port))
                    {
                        port = "1428";
                    }
                    break;
                case SoftVersionType.ZHLocal:
                    if (string.IsNullOrEmpty(port))
                    {
                        port = "1429";
                    }
                    break;
                case SoftVersionType.JCLocal:
                    if (string.IsNullOrEmpty(port))
                    {
                        port = "1430";
                    }
                    break;
                case SoftVersionType.FWYLocal:
                    if (string.IsNullOrEmpty(port))
                    {
                        port = "1431";
                    }
                    break;
            }
            tzxTxbPort.Text = port;
        }
    }
}
