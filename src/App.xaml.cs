using System.Windows;
using DraneTix.Common;
using DraneTix.Views;

namespace DraneTix
{
    /// <summary>
    /// 程序入口：单实例检查，启动本地数据库，初始化设备与数据，显示服务窗口
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // 已有实例时通知它显示窗口，本实例退出
            if (!SingleInstance.IsLocalServiceContinue())
            {
                Shutdown();
                return;
            }
            MySqlManagerMent.StartMySqlServer();
            DataInitManager.InitDataThread();
            new MainWindow().Show();
        }
    }
}
