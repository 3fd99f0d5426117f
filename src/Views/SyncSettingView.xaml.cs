/*
 * Lets the user choose whether central data sync runs immediately or inside a daily time window,
 * and how many days data are kept, storing each choice as a common front-office parameter. When
 * the window loads, InitializeSetting reads the stored values back into the controls and falls
 * back to immediate mode and a 00:00 to 23:59 window when nothing is stored. Checking or
 * unchecking the immediate option shows or hides the time-window panel. Btn_save_Click writes
 * mode, start, end and keep-days in turn and then closes; closing the window any other way saves
 * nothing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ZenrarenControlComponentLib.Template;
using ZenrarenDatabaseEntityFunction.BLL.FrontSettingManagement;
using ZenrarenDatabaseEntityFunction.Common;
using Newtonsoft.Json;
using Microsoft.Win32;
using ZenrarenMemProLocalServerLib;
using ZenrarenScsyndataLibrary;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;

namespace DraneTix.Views
{
    /// <summary>
    /// SyncSettingView.xaml 的交互逻辑
    /// </summary>
    public partial class SyncSettingView : WindowBase
    {
        /// <summary>
        /// 自动关闭消息提示框
        /// </summary>
        public int m_i_auto_close_prompt_dialog_box = 0;
        /// <summary>
        /// Stored settings are not read here; Window_Loaded fills the controls once they exist.
        /// </summary>
        public SyncSettingView()
        {
            this.InitializeComponent();
        }
        private void Btn_save_Click(object sender, RoutedEventArgs e)
        {
            //保存设置
            string syncMode = ZenrarenBusinessFunction.BLL.CentralSyncSetting.CentralSyncSettingManager.RightNowSyncDataMode;
            // The mode defaults to immediate and becomes timing only when the time option is
            // checked; IsChecked is a nullable bool, so a null state also counts as immediate.
            if (this.syncTime.IsChecked == true)
            {
                syncMode = ZenrarenBusinessFunction.BLL.CentralSyncSetting.CentralSyncSettingManager.TimingSyncDataMode;
            }
            // Written under the common key group, the same group InitializeSetting reads from, so
            // the two methods must keep using matching keys.
            ZenrarenDatabaseEntityFunction.BLL.FrontSettingManagement.FrontOfficeParameterSettingManager.Instance.SetParameterModelByKey(ZenrarenBusinessFunction.BLL.CentralSyncSetting.CentralSyncSettingManager.SyncDataMode, syncMode, ZenrarenDatabaseEntityFunction.Models.FrontSettingManagement.FrontOfficeParameterSettingModel.Key_Common);

            //开始时间
            string startTime = this.dtSyncStartTime.SelectedDateTime.ToShortTimeString();
            // Start and end are saved even in immediate mode, so a previously chosen window is
            // kept when the user switches back to timing later.
            ZenrarenDatabaseEntityFunction.BLL.FrontSettingManagement.FrontOfficeParameterSettingManager.Instance.SetParameterModelByKey(ZenrarenBusinessFunction.BLL.CentralSyncSetting.CentralSyncSettingManager.TimingSyncStartTime, startTime, ZenrarenDatabaseEntityFunction.Models.FrontSettingManagement.FrontOfficeParameterSettingModel.Key_Common);
            //结束时间
            string endTime = this.dtSyncEndTime.SelectedDateTime.ToShortTimeString();
            ZenrarenDatabaseEntityFunction.BLL.FrontSettingManagement.FrontOfficeParameterSettingManager.Instance.SetParameterModelByKey(ZenrarenBusinessFunction.BLL.CentralSyncSetting.CentralSyncSettingManager.TimingSyncEndTime, endTime, ZenrarenDatabaseEntityFunction.Models.FrontSettingManagement.FrontOfficeParameterSettingModel.Key_Common);

            //保存天数
            string days = this.tbKeepDays.InputValue.ToString();
            ZenrarenDatabaseEntityFunction.BLL.FrontSettingManagement.FrontOfficeParameterSettingManager.Instance.SetParameterModelByKey(ZenrarenBusinessFunction.BLL.CentralSyncSetting.CentralSyncSettingManager.KeepDays, days, ZenrarenDatabaseEntityFunction.Models.FrontSettingManagement.FrontOfficeParameterSettingModel.Key_Common);
            // Closing only after all four writes means a failure in any write leaves the window
            // open.
            this.Close();
        }
        private void InitializeSetting()
        {
            // Defaults are set first so they remain whenever a stored value is empty;
            // Convert.ToDateTime on a time-only string such as "23:59" gives that time on today's
            // date.
            this.dtSyncStartTime.SelectedDateTime = Convert.ToDateTime("00:00");
            this.dtSyncEndTime.SelectedDateTime = Convert.ToDateTime("23:59");
            //同步方式
            string syncDataMode = ZenrarenDatabaseEntityFunction.BLL.FrontSettingManagement.FrontOfficeParameterSettingManager.Instance.GetParameterValueByKey(ZenrarenBusinessFunction.BLL.CentralSyncSetting.CentralSyncSettingManager.SyncDataMode, ZenrarenDatabaseEntityFunction.Models.FrontSettingManagement.FrontOfficeParameterSettingModel.Key_Common);
            // Any stored value other than the timing mode, including an empty one, selects
            // immediate sync.
            if (!string.IsNullOrEmpty(syncDataMode) && syncDataMode == ZenrarenBusinessFunction.BLL.CentralSyncSetting.CentralSyncSettingManager.TimingSyncDataMode)
            {
                this.syncTime.IsChecked = true;
                this.syncRightNow.IsChecked = false;
                // The panel is set directly here too, so its state matches the loaded mode whether
                // or not the Checked handlers fire.
                this.wpTimeSyncPanel.Visibility = Visibility.Visible;
            }
            else
            {
                this.syncTime.IsChecked = false;
                this.syncRightNow.IsChecked = true;
                this.wpTimeSyncPanel.Visibility = Visibility.Collapsed;
            }
            //开始时间
            string startTime = ZenrarenDatabaseEntityFunction.BLL.FrontSettingManagement.FrontOfficeParameterSettingManager.Instance.GetParameterValueByKey(ZenrarenBusinessFunction.BLL.CentralSyncSetting.CentralSyncSettingManager.TimingSyncStartTime, ZenrarenDatabaseEntityFunction.Models.FrontSettingManagement.FrontOfficeParameterSettingModel.Key_Common);
            if (!string.IsNullOrEmpty(startTime))
            {
                // Convert.ToDateTime throws FormatException for a stored string it cannot parse,
                // and nothing here catches it.
                this.dtSyncStartTime.SelectedDateTime = Convert.ToDateTime(startTime);
            }
            //结束时间
            string endTime = ZenrarenDatabaseEntityFunction.BLL.FrontSettingManagement.FrontOfficeParameterSettingManager.Instance.GetParameterValueByKey(ZenrarenBusinessFunction.BLL.CentralSyncSetting.CentralSyncSettingManager.TimingSyncEndTime, ZenrarenDatabaseEntityFunction.Models.FrontSettingManagement.FrontOfficeParameterSettingModel.Key_Common);
            if (!string.IsNullOrEmpty(endTime))
            {
                this.dtSyncEndTime.SelectedDateTime = Convert.ToDateTime(endTime);
            }
            //天数
            string keepDays = ZenrarenDatabaseEntityFunction.BLL.FrontSettingManagement.FrontOfficeParameterSettingManager.Instance.GetParameterValueByKey(ZenrarenBusinessFunction.BLL.CentralSyncSetting.CentralSyncSettingManager.KeepDays, ZenrarenDatabaseEntityFunction.Models.FrontSettingManagement.FrontOfficeParameterSettingModel.Key_Common);
            if (!string.IsNullOrEmpty(keepDays))
            {
                // The saved text is assigned back to Text as is, the inverse of reading InputValue
                // on save.
                this.tbKeepDays.Text = keepDays;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            InitializeSetting();
        }

        private void syncRightNow_Checked(object sender, RoutedEventArgs e)
        {
            // Guards against the event firing before the panel field is assigned, as can happen
            // while InitializeComponent is still building the window.
            if (this.wpTimeSyncPanel!=null)
            {
                this.wpTimeSyncPanel.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Unchecking immediate reveals the panel; this relies on the two options being mutually
        /// exclusive, so the syncTime handlers can stay empty.
        /// </summary>
        private void syncRightNow_Unchecked(object sender, RoutedEventArgs e)
        {
            if (this.wpTimeSyncPanel!=null)
            {
                this.wpTimeSyncPanel.Visibility = Visibility.Visible;
            }
        }

        private void syncTime_Checked(object sender, RoutedEventArgs e)
        {

        }

        private void syncTime_Unchecked(object sender, RoutedEventArgs e)
        {

        }
    }
}
