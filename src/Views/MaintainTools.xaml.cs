/*
 * Code-behind for a maintenance window whose buttons each run an administrative database,
 * licensing or data-transfer action. On load, it reads the shop record and several setting rows to
 * decide which buttons to show or hide. Most handlers follow the same sequence: a modal password
 * prompt, then a yes/no confirmation, then the action, then a result message. Long-running work is
 * either queued on the dispatcher behind a modal loading window or handed to a background task.
 * Database re-initialisation is a chain: a click handler, two dispatcher-queued steps, and a
 * completion callback registered with the database helper.
 */
using System;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

using ZenrarenControlComponentLib.Windows.Public;
using ZenrarenCustomControls.UI.Windows;
using ZenrarenDatabaseEntityFunction.Common;
using System.Threading.Tasks;
using DraneTix.Views.RepairView;
using ZenrarenMemProLocalServerLib.StaticVariables;

namespace DraneTix.Views
{
    /// <summary>
    /// MaintainTools.xaml 的交互逻辑
    /// </summary>
    public partial class MaintainTools : ZenrarenControlComponentLib.Template.WindowBase
    {
        public MaintainTools()
        {
            InitializeComponent();
            ZENRARENCommonFunction.Core.Win32API.PreventForCurrentThread(true);
        }

        /// <summary>
        /// 窗口加载，按当前状态显示按钮
        /// </summary>
        private void MaintainTools_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                var shopInfo = ZenrarenDatabaseEntityFunction.BLL.SystemManagement.SoftShopManagement.Instance.GetShopInfoModel();
                if (shopInfo == null)
                {
                    btnDBReset.Visibility = Visibility.Visible;
                }
                // The server-port button stays visible only while the shared flag reports a server
                // start-up error.
                if (!DraneTix.Modules.StaticVariables.PublicVariables.ServerRuningError)
                {
                    btnServerPort.Visibility = Visibility.Collapsed;
                }
                // The configuration button appears only when both the enable row and the config
                // row of the bell settings hold "1". If the first row is missing or differs, the
                // second row is never read.
                var setting = ZenrarenDatabaseEntityFunction.BLL.BaseDataManagement.ClockTelegraphManager.Instance.jccsIsExistDataByKeyModel("v_bell_device_enable", "bell_setting");
                if (setting != null && setting.v_value == "1")
                {
                    setting = ZenrarenDatabaseEntityFunction.BLL.BaseDataManagement.ClockTelegraphManager.Instance.jccsIsExistDataByKeyModel("v_bell_device_config", "bell_setting");
                    if (setting != null && setting.v_value == "1")
                    {
                        btnConfiguration.Visibility = Visibility.Visible;
                    }
                }
                // When the VIP database already exists, the data-init service button is hidden.
                if (new MySqlHelper().HasVipDataBaseExits())
                {
                    btnDataInitService.Visibility = Visibility.Collapsed;
                }
                // This reuses the shop record already fetched above. The empty catch that follows
                // means any exception leaves the remaining buttons at their XAML defaults.
                SetBatchUploadVisibility(shopInfo);
            }
            catch { }
        }

        /// <summary>
        /// 根据商家信息显示批量数据传输按钮
        /// </summary>
        private void SetBatchUploadVisibility(ZenrarenDatabaseEntityFunction.sys_shop_reg_info shopInfo)
        {
            // The batch-upload button stays at its XAML default unless a shop record exists, its
            // registration code decodes to JSON other than the literal "null", and that JSON has
            // webStatus equal to "1".
            if (shopInfo == null)
            {
                return;
            }
            string str = ZENRARENCommonFunction.Common.CEncoder.Decode(shopInfo.v_reg_code);
            if (str == "null")
            {
                return;
            }
            // Deserialising the literal JSON null also yields null, so the following check covers
            // that case as well as an empty result.
            var resModel = Newtonsoft.Json.JsonConvert.DeserializeObject<ZenrarenMemProLocalServerLib.Model.GetShopInfoResModel>(str);
            if (resModel == null)
            {
                return;
            }
            if (resModel.webStatus == "1")
            {
                btnBatchUploadData.Visibility = Visibility.Visible;
            }
        }

        #region 基础数据

        /// <summary>
        /// 密码统一修改
        /// </summary>
        private void btnPassword_Click(object sender, RoutedEventArgs e)
        {
            // The BasePwd prompt is used here instead of the parameterless one, and ShowDelete =
            // false removes the delete option from it. The action runs only if hasVerificationPwd
            // is true after the dialog closes.
            VerificationPwd window = new VerificationPwd(PwdType.BasePwd);
            window.Owner = this;
            window.WindowTitle = window.Title = "基础密码";
            window.ShowDelete = false;
            window.ShowDialog();
            if (window.hasVerificationPwd)
            {
                MessageAlert msgWindow = new MessageAlert(1, "提示", "您确定要初始基础密码吗？") { Owner = this };
                msgWindow.ShowDialog();
                if (msgWindow.YesBtnSelected)
                {
                    // The same UpdateDatabase(true) call is used by the demo setup further down.
                    // Only a true result gives feedback; a false result closes silently.
                    var result = ZenrarenDatabaseEntityFunction.Common.MySqlDataBaseHelper.UpdateDatabase(true);
                    if (result)
                    {
                        Window msg = new MessageAlert(0, "提示", "密码初始成功");
                        msg.Owner = this;
                        msg.ShowDialog();
                    }
                }
            }
        }

        /// <summary>
        /// 初始化数据库
        /// </summary>
        private void btnDBInit_Click(object sender, RoutedEventArgs e)
        {
            VerificationPwd window = new VerificationPwd();
            window.Owner = this;
            window.WindowTitle = window.Title = "初始化数据库";
            window.ShowDialog();
            if (window.hasVerificationPwd)
            {
                MessageAlert msgWindow = new MessageAlert(1, "提示", "您确定要初始化数据库吗？") { Owner = this };
                msgWindow.ShowDialog();
                if (msgWindow.YesBtnSelected)
                {
                    // The directory is checked before anything is stopped or deleted, so a missing
                    // path aborts with a message and leaves the database untouched.
                    string dbPath = ZenrarenDatabaseEntityFunction.Common.EfConstantHelper.GetDBPath();
                    if (!System.IO.Directory.Exists(dbPath))
                    {
                        MessageAlert pathMsg = new MessageAlert(0, "提示", "数据库路径不存在！");
                        pathMsg.ShowDialog();
                        return;
                    }
                    ZenrarenDatabaseEntityFunction.Common.MySqlDataBaseHelper.SetMySqlDBPath(dbPath);
                    // The start step is queued rather than called, so it runs only once the
                    // loading window below is showing. ShowDialog blocks this handler but keeps
                    // pumping dispatcher messages, which lets the queued work run while the window
                    // is modal.
                    Dispatcher.BeginInvoke(new Action(StartInitDataBase), null);
                    new LoadingWindow() { Owner = this }.ShowDialog();
                }
            }
        }

        /// <summary>
        /// Registers InitDataBaseCallBack with the helper's callback delegate before queuing the
        /// reinstall. This order makes the callback available to the helper before FirstInitMySqlDB
        /// runs.
        /// </summary>
        private void StartInitDataBase()
        {
            ZenrarenDatabaseEntityFunction.Common.MySqlDataBaseHelper.InitCallBackHanlde = new ZenrarenDatabaseEntityFunction.Common.MySqlDataBaseHelper.InitDBCallBackDelegate(InitDataBaseCallBack);
            Dispatcher.BeginInvoke(new Action(ReinstallMySqlDataBase), null);
        }

        /// <summary>
        /// The callback body is marshalled through BeginInvoke, so it can be called from any
        /// thread. Marking the init status valid and showing the completion message both happen on
        /// the UI thread.
        /// </summary>
        private void InitDataBaseCallBack()
        {
            try
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    ZenrarenDatabaseEntityFunction.Common.EfConstantHelper.SetInitDBStatus();
                    MessageAlert msg = new MessageAlert(0, "提示", "数据库初始化完成");
                    msg.ShowDialog();
                }), null);
            }
            catch { }
        }

        /// <summary>
        /// Runs on the UI thread while the loading window is modal, and the two-second sleep blocks
        /// it. The MySQL process is stopped before its data is deleted, and the init status is
        /// marked invalid first. That status becomes valid again only in InitDataBaseCallBack.
        /// </summary>
        private void ReinstallMySqlDataBase()
        {
            ZenrarenDatabaseEntityFunction.Common.MySqlDataBaseHelper.StopMysqlExe();
            ZenrarenDatabaseEntityFunction.Common.EfConstantHelper.SetInitDBStatusInvalid();
            ZenrarenDatabaseEntityFunction.Common.MySqlDataBaseHelper.DeleteMySqlData();
            System.Threading.Thread.Sleep(2000);
            ZenrarenDatabaseEntityFunction.Common.MySqlDataBaseHelper.FirstInitMySqlDB();
        }

        /// <summary>
        /// 数据库重新初始化
        /// </summary>
        private void btnDataBaseReinit_Click(object sender, RoutedEventArgs e)
        {
            VerificationPwd window = new VerificationPwd();
            window.Owner = this;
            window.WindowTitle = window.Title = "数据初始化";
            window.ShowDialog();
            if (window.hasVerificationPwd)
            {
                MessageAlert msgWindow = new MessageAlert(1, "提示", "您确定要恢复出厂设置？") { Owner = this };
                msgWindow.ShowDialog();
                if (msgWindow.YesBtnSelected)
                {
                    // Queuing returns the handler at once. ResetDataBase then starts a Task, so
                    // the reset runs on a pool thread. No completion message is shown, and a
                    // failure is not reported to this window.
                    Dispatcher.BeginInvoke(new Action(ResetDataBase), null);
                }
            }
        }

        private void ResetDataBase()
        {
            Task.Factory.StartNew(() =>
            {
                ZenrarenDatabaseEntityFunction.Common.MySqlDataBaseHelper.ResetZenrarenDatabase();
            });
        }

        /// <summary>
        /// DB修复
        /// </summary>
        private void btnDBRepair_Click(object sender, RoutedEventArgs e)
        {
            VerificationPwd window = new VerificationPwd();
            window.Owner = this;
            window.WindowTitle = window.Title = "数据库修复";
            window.ShowDialog();
            if (window.hasVerificationPwd)
            {
                MessageAlert msgWindow = new MessageAlert(1, "提示", "您确定要修复数据库吗？") { Owner = this };
                msgWindow.ShowDialog();
                if (msgWindow.YesBtnSelected)
                {
                    MySqlHelper privateSet = new MySqlHelper();
                    // Only the result of this first statement decides whether the success message
                    // appears. The two statements after it run either way, and their results are
                    // ignored.
                    string sql = "UPDATE base_menu_permissions SET i_user_permissions_status = 0 WHERE v_user_permissions_value = 1101";
                    var result = privateSet.ExecBaseCommand(sql);
                    // Deletes log rows except two ids: the overall highest i_id, and the lowest
                    // i_id among rows created within the last 185 days. Each is wrapped in IFNULL,
                    // giving 0 when no row matches. The derived tables a and b let MySQL select
                    // from the same table it is deleting from.
                    string sql1 = "delete from sys_logger_info where i_id not in(SELECT * from(select IFNULL(max(i_id),0) from sys_logger_info order by i_id desc LIMIT 10000)a) and i_id not in(select * from(select IFNULL(min(i_id),0) from sys_logger_info WHERE DATEDIFF(NOW(),dt_create_time)<185)b)";
                    privateSet.ExecBaseCommand(sql1);
                    string sql2 = "UPDATE base_menu_permissions SET v_user_permissions_descript= '新增银行卡号与工号' WHERE v_user_permissions_value = 10137";
                    privateSet.ExecBaseCommand(sql2);
                    if (result)
                    {
                        Window msg = new MessageAlert(0, "提示", "修复成功");
                        msg.Owner = this;
                        msg.ShowDialog();
                    }
                }
            }
        }

        /// <summary>
        /// 查询分析器
        /// </summary>
        private void btnQueryAnalysisDevice_Click(object sender, RoutedEventArgs e)
        {
            VerificationPwd window = new VerificationPwd();
            window.Owner = this;
            window.WindowTitle = window.Title = "查询分析器";
            window.ShowDialog();
            if (window.hasVerificationPwd)
            {
                Window queryWindow = new QueryEditView() { Owner = this };
                queryWindow.ShowDialog();
            }
        }

        /// <summary>
        /// Demo
        /// </summary>
        private void btnDemo_Click(object sender, RoutedEventArgs e)
        {
            // The demo switch uses the BasePwd prompt, like the password reset.
            VerificationPwd window = new VerificationPwd(PwdType.BasePwd);
            window.Owner = this;
            window.WindowTitle = window.Title = "软件Demo版";
            window.ShowDialog();
            if (window.hasVerificationPwd)
            {
                MessageAlert msgWindow = new MessageAlert(1, "提示", "您确定要开启软件Demo版？") { Owner = this };
                msgWindow.ShowDialog();
                if (msgWindow.YesBtnSelected)
                {
                    // The success message is shown right after MakeDemoDataBase is started, before
                    // its database update has finished.
                    if (new MySqlHelper().ExecDemoData())
                    {
                        // MethodInvoker.BeginInvoke runs MakeDemoDataBase asynchronously. That
                        // method then starts its own Task, so the update runs off the UI thread.
                        new System.Windows.Forms.MethodInvoker(MakeDemoDataBase).BeginInvoke(null, null);

                        Window msg = new MessageAlert(0, "提示", "软件Demo版开启成功");
                        msg.Owner = this;
                        msg.ShowDialog();
                    }
                }
            }
        }

        private void MakeDemoDataBase()
        {
            Task.Factory.StartNew(() =>
            {
                // The shared status text shows a progress message during UpdateDatabase(true) and
                // is cleared to an empty string once the call returns.
                ZenrarenMemProLocalServerLib.StaticVariables.PublicVariables.ServerInitStausStr = "正在初始化数据库......";
                ZenrarenDatabaseEntityFunction.Common.MySqlDataBaseHelper.UpdateDatabase(true);
                ZenrarenMemProLocalServerLib.StaticVariables.PublicVariables.ServerInitStausStr = "";
            });
        }

        #endregion

        #region 网络设置

        /// <summary>
        /// 端口设置
        /// </summary>
        private void btnPortSettings_Click(object sender, RoutedEventArgs e)
        {
            Window msg = new ServerPortView() { Owner = this };
            msg.ShowDialog();
        }

        /// <summary>
        /// 当前软件试用总天数或跳点转柜台正式版设置
        /// </summary>
        private void btnSetUseDays_Click(object sender, RoutedEventArgs e)
        {
            // Changing days requires the AdvPwd prompt rather than the basic one.
            VerificationPwd window = new VerificationPwd(PwdType.AdvPwd);
            window.Owner = this;
            window.WindowTitle = window.Title = "天数修改";
            window.ShowDialog();
            if (window.hasVerificationPwd)
            {
                int days = 0;
                //判断试用天数是否已达到45天
                days = ZenrarenDatabaseEntityFunction.BLL.BillsManagement.BillsManager.Instance.GetTableUserDays();
                // The trial-day count is checked before the confirmation. For example, a count of
                // 45 or more shows the warning and stops, while 44 continues to the yes/no prompt.
                if (days >= 45)
                {

                    Window msgAltert = new MessageAlert(1, "提示", "试用版已超过" + days + "天，请联系服务商处理！");
                    msgAltert.Owner = this;
                    msgAltert.ShowDialog();
                    return;
                }
                MessageAlert msgWindow = new MessageAlert(1, "提示", "您确定要将软件转为正式版吗？") { Owner = this };
                msgWindow.ShowDialog();
                if (msgWindow.YesBtnSelected)
                {
                    //生成正式版需求激活创建 改为服务器激活方式
                    ZenrarenDatabaseEntityFunction.Common.EfConstantHelper.SetServerAccount("服务器跳点转正式版时间为：" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                    ZenrarenMemProLocalServerLib.Common.ConfigManager.SetSoftLicensStatus("IsServerSoftLicens=true");
                    Window msg = new MessageAlert(0, "提示", "软件转正式版完成");
                    msg.Owner = this;
                    msg.ShowDialog();
                }
            }
        }

        /// <summary>
        /// 商家信息
        /// </summary>
        private void btnShopInfo_Click(object sender, RoutedEventArgs e)
        {
           #region 商家信息
            // Gates on activation before asking for a password. A missing record, an empty
            // registration code, or a code that decodes to "null" all show the same not-activated
            // message.
            var shopInfo = ZenrarenDatabaseEntityFunction.BLL.SystemManagement.SoftShopManagement.Instance.GetShopInfoModel();
            if (shopInfo == null || string.IsNullOrEmpty(shopInfo.v_reg_code))
            {
                Window msg = new MessageAlert(0, "提示", "当前商家未激活，请激活后进入！");
                msg.Owner = this;
                msg.ShowDialog();
                return;
            }
            //解析信息
            string str = ZENRARENCommonFunction.Common.CEncoder.Decode(shopInfo.v_reg_code);
            if (str == "null")
            {

                Window msg = new MessageAlert(0, "提示", "当前商家未激活，请激活后进入！");
                msg.Owner = this;
                msg.ShowDialog();
                return;
            }
            var resModel = Newtonsoft.Json.JsonConvert.DeserializeObject<ZenrarenMemProLocalServerLib.Model.GetShopInfoResModel>(str);
            if (resModel == null)
            {
                return;
            }

            if (resModel.openBak == "1")//是否开启数据备份
            {
                // The shared cloud-backup flag is set as soon as openBak is "1". It stays true
                // even if the password prompt below fails or is cancelled.
                DraneTix.Modules.StaticVariables.PublicVariables.IsNeedDataCloudBackup = true;
               
            }
            else
            {
                Window msg = new MessageAlert(0, "提示", "当前商家未开启数据备份功能，请开启后进入！");
                msg.Owner = this;
                msg.ShowDialog();
                return;
            }
            #endregion

            // This prompt keeps its default title, unlike the other handlers, which set
            // WindowTitle and Title.
            VerificationPwd window = new VerificationPwd(PwdType.BasePwd) { Owner = this };
            window.ShowDialog();
          

            if (window.hasVerificationPwd)
            {
                Window msg = new CloudDataView() { Owner = this};
                msg.ShowDialog();
            }
        }

        /// <summary>
        /// 数据维护
        /// </summary>
        private void btnDataMaintain_Click(object sender, RoutedEventArgs e)
        {
            VerificationPwd window = new VerificationPwd(PwdType.BasePwd);
            window.Owner = this;
            window.WindowTitle = window.Title = "数据维护";
            window.ShowDialog();
            if (window.hasVerificationPwd)
            {
                MessageAlert msgWindow = new MessageAlert(1, "提示", "您确定要执行数据维护吗？") { Owner = this };
                msgWindow.ShowDialog();
                if (msgWindow.YesBtnSelected)
                {
                    MySqlHelper privateSet = new MySqlHelper();
                    string sql = "MAINTAIN_SQL_PLACEHOLDER";
                    // No message is shown when the command returns false.
                    if (privateSet.ExecBaseCommand(sql))
                    {
                        Window msg = new MessageAlert(0, "提示", "数据维护成功");
                        msg.Owner = this;
                        msg.ShowDialog();
                    }
                }
            }
        }
        #endregion

        #region 数据库修复【修复表】

        /// <summary>
        /// 修复表
        /// </summary>
        private void btnRepairTable_Click(object sender, RoutedEventArgs e)
        {
            // Scanning runs synchronously on the UI thread. Whatever text it returns is shown
            // as-is in an unowned message box.
            string logStr = ZenrarenDatabaseEntityFunction.Common.LocalDatabaseHelper.ScanLoaclDatabaseAndTable();
            MessageAlert msg = new MessageAlert(0, "提示", logStr);
            msg.ShowDialog();
        }
        #endregion

        #region 门岗设置
        /// <summary>
        /// 设备配置按钮
        /// </summary>
        private void btnBellDeviceConfig_Click(object sender, RoutedEventArgs e)
        {
            Window msg = new BellDeviceConfig() { Owner= this};
            msg.ShowDialog();
        }
        #endregion

        /// <summary>
        /// 数据库批量传输
        /// </summary>
        private void btnBatchUploadData_Click(object sender, RoutedEventArgs e)
        {
           
            VerificationPwd window = new VerificationPwd(PwdType.BasePwd);
            window.Owner = this;
            window.WindowTitle = window.Title = "批量数据传输";
            window.ShowDelete = false;
            window.ShowDialog();
            if (window.hasVerificationPwd)
            {
              

                MessageAlert msgWindow = new MessageAlert(1, "提示", "您确定要批量数据传输吗？") { Owner = this };
                msgWindow.ShowDialog();
                if (msgWindow.YesBtnSelected)
                {
                    // The upload runs synchronously on the UI thread, so the dispatcher is pumped
                    // once to draw the mask first. The mask is hidden again only after the call and
                    // its message box have returned.
                    loadingMask.Visibility = Visibility.Visible;
                    ZenrarenMemProLocalServerLib.Common.DispatcherHelper.DoEvents();
                    // The argument 31 is passed straight to the batch-upload API. Its true or
                    // false result only chooses between the success and parse-error messages.
                    if (ZenrarenScsyndataLibrary.API.BatchUploadManager.APIBatchUploadData.loadBatchUploadData(31))
                    {
                        Window toastTip = new MessageAlert(0, "提示", "分批下发数据成功！");
                        toastTip.Owner = this;
                        toastTip.ShowDialog();


                    }
                    else
                    {
                        Window toastTip = new MessageAlert(0, "提示", "分批下发数据解析错误！");
                        toastTip.Owner = this;
                        toastTip.ShowDialog();
                    }
                    loadingMask.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// 数据修复
        /// </summary>
        private void btnRepaireData_Click(object sender, RoutedEventArgs e)
        {
            // Uses the default password prompt before opening the repair view as an owned modal
            // dialog.
            VerificationPwd window = new VerificationPwd();
            window.Owner = this;
            window.WindowTitle = window.Title = "数据修复";
            window.ShowDialog();
            if (window.hasVerificationPwd)
            {
          
                Window msg = new DraneTix.Views.RepairView.RepaieDataView() { Owner = this};
                msg.ShowDialog();

            }
        }

        /// <summary>
        /// 数据同步设置
        /// </summary>
        private void btnSettingSortOrder_Click(object sender, RoutedEventArgs e)
        {
            // The sync-settings view opens only after the BasePwd prompt reports success.
            VerificationPwd window = new VerificationPwd(PwdType.BasePwd);
            window.Owner = this;
            window.WindowTitle = window.Title = "数据同步设置";
            window.ShowDialog();
            if (window.hasVerificationPwd)
            {
                Window msg = new SyncSettingView() { Owner = this };
                msg.ShowDialog();
            }
        }
    }
}
