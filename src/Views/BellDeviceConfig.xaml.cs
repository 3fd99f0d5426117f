/*
 * Backs a settings window that edits a device's network addresses and its download mode, keeping
 * them in an ini file. On load it guesses the server and gateway addresses from this computer's
 * first IPv4 address, then lets non-empty ini values replace those guesses and selects the
 * download mode stored there. Confirm pings the cabinet address, then saveInfo validates the four
 * addresses and joins them with the port and the serial number into one string for
 * UpdateJXDBaseStationData. It writes the ini only when that call returns 1. Changing the combo
 * box writes the mode to the ini at once, apart from Confirm.
 */
using System;
using System.Xaml;
using System.Net;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Documents;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.IO;
using ZENRARENCommonFunction.Common;
using Microsoft.Win32;
using ZenrarenCustomControls.UI;
using ZenrarenControlComponentLib;
using ZenrarenControlComponentLib.Windows.Setting;

namespace DraneTix.Views
{
    /// <summary>
    /// BellDeviceConfig.xaml 的交互逻辑
    /// </summary>
    public partial class BellDeviceConfig : ZenrarenControlComponentLib.Template.WindowBase
    {
        /// <summary>
        /// Relative path from DAndOConfig; the constructor rewrites it against the application base
        /// directory before any IniFileManager is built from it.
        /// </summary>
        string iniPath =  DAndOConfig.SourceDataConfigPath;
        /// <summary>
        /// Null until Window_Loaded or the first selection change creates it; saveInfo relies on
        /// one of those having run first.
        /// </summary>
        IniFileManager iniManager;
        public BellDeviceConfig()
        {
            this.InitializeComponent();
            // Path.Combine returns iniPath unchanged when it is already rooted; otherwise the base
            // directory is put in front of it.
            iniPath = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, iniPath);
            if (ZenrarenComboBoxDownloadType != null)
            {
                // Item order matters: index 0 and 1 are the values Window_Loaded selects and the
                // selection handler maps to SourceDownloadType and FPSConnectType.
                ZenrarenComboBoxDownloadType.Items.Add("源数据空间域直接渲染下载");
                ZenrarenComboBoxDownloadType.Items.Add("FPS协议连接下载");
            }
            
        }

      

        #region 关闭按钮
        void btnCancle_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        #endregion


        #region 检查输入是否有效
        /// <summary>
        /// ip合法性检查
        /// </summary>
        private bool IPCheck(String str)
        {
            bool ipCheck = false;
            // One octet from 0 to 255: 250-255, 200-249, any three digits 000-199 (so "010"
            // passes), or 0-99 without a leading zero; the ^ and $ anchors reject "1.2.3.4.5" and
            // trailing text.
            string num = "(25[0-5]|2[0-4]\\d|[0-1]\\d{2}|[1-9]?\\d)";
            if (Regex.IsMatch(str, ("^" + num + "\\." + num + "\\." + num + "\\." + num + "$")))
            {
                ipCheck = true;
            }
            return ipCheck;
        }
        #endregion


        #region 保存按钮
        void btnConfirm_Click(object sender, RoutedEventArgs e)
        {
            Ping pingSender = new Ping();

            // The entered cabinet address is pinged with a 1000 ms timeout. Validation, the device
            // update and the ini writes run only when that ping succeeds; an address that IPCheck
            // refuses is not pinged, and saveInfo reports it.
            string host = textBoxJZ.InputValue.Trim();
            int timeout = 1000;
            PingReply result = IPCheck(host) ? pingSender.Send(host, timeout) : null;
            pingSender.Dispose();
            // Any status other than Success, such as TimedOut, ends in the same-subnet hint and
            // nothing is saved.
            if (result == null || result.Status == IPStatus.Success)
            {
                saveInfo();
            }
            else
            {
                Window msg = new ZenrarenControlComponentLib.Windows.Public.MessageAlert(ZenrarenControlComponentLib.Windows.Public.MessageAlert.MessageAlertType.CSAlertInfo, "提示", "请检查IP地址是否与本电脑在统一网段?");
                msg.Owner = this;
                msg.ShowDialog();

            }
        }

        /// <summary>
        /// 保存配置文件
        /// </summary>
        private void saveInfo()
        {
            string jzNum = textBoxJZ.InputValue.Trim();
            // The four checks run in order and stop at the first bad field, focusing it so the
            // user corrects that one before retrying.
            if (!IPCheck(jzNum))
            {
                Window msg = new ZenrarenControlComponentLib.Windows.Public.MessageAlert(ZenrarenControlComponentLib.Windows.Public.MessageAlert.MessageAlertType.CSAlertInfo, "警告", "请输入机柜的有效IP地址(例3.1.1.1)");
                msg.Owner = this;
                msg.ShowDialog();
                this.textBoxJZ.Focus();
                return;

            }
            string ymNum =textBoxYM.InputValue.Trim();
            if (!IPCheck(ymNum))
            {
                Window msg = new ZenrarenControlComponentLib.Windows.Public.MessageAlert(ZenrarenControlComponentLib.Windows.Public.MessageAlert.MessageAlertType.CSAlertInfo, "警告", "请输入室源数据采集区（子网段）IP地址");
                msg.Owner = this;
                msg.ShowDialog();
                this.textBoxYM.Focus();
                return;
            }
            string wgNum = textBoxWG.InputValue.Trim();
            if (!IPCheck(wgNum))
            {
                Window msg = new ZenrarenControlComponentLib.Windows.Public.MessageAlert(ZenrarenControlComponentLib.Windows.Public.MessageAlert.MessageAlertType.CSAlertInfo, "警告", "请输入接收机外部通讯网网关");
                msg.Owner = this;
                msg.ShowDialog();
                this.textBoxWG.Focus();
                return;
            }
            string fwqNum = textBoxFWQ.InputValue.Trim();
            if (!IPCheck(fwqNum))
            {
                Window msg = new ZenrarenControlComponentLib.Windows.Public.MessageAlert(ZenrarenControlComponentLib.Windows.Public.MessageAlert.MessageAlertType.CSAlertInfo, "警告", "请输入面板服务器IP地址");
                msg.Owner = this;
                msg.ShowDialog();
                this.textBoxFWQ.Focus();
                return;
            }
            List<string> list = new List<string>();
            jzNum = jzNum.Replace(".", "\r");
            list.Add(jzNum);
            ymNum = ymNum.Replace(".", "\r");
            list.Add(ymNum);
            wgNum = wgNum.Replace(".", "\r");
            list.Add(wgNum);
            fwqNum = fwqNum.Replace(".", "\r");
            list.Add(fwqNum);
            // The port goes in as entered; unlike the four addresses it is not checked before
            // being sent.
            list.Add(textBoxFWQPort.InputValue.ToString());
            list.Add(DAndOConfig.BellSerailNum);
            string device = "";
            foreach (string item in list)
            {
                device = device + item + "\r";
            }
            // Only a return of 1 counts as success; any other value leaves the ini untouched and
            // reports failure.
            int rstValue = ZenrarenMemProLocalServerLib.DataDownloadHelper.BellDataDownloadManager.UpdateJXDBaseStationData(device);

            if (rstValue == 1)
            {
                // The ini keeps the dotted forms from each box's Text, so the next Window_Loaded
                // can show them back as entered.
                iniManager.iniWriteValue(DAndOConfig.NetWorkSection, DAndOConfig.JZSection, this.textBoxJZ.Text.Trim());
                iniManager.iniWriteValue(DAndOConfig.NetWorkSection, DAndOConfig.YMSection, this.textBoxYM.Text.Trim());
                iniManager.iniWriteValue(DAndOConfig.NetWorkSection, DAndOConfig.WGSection, this.textBoxWG.Text.Trim());
                iniManager.iniWriteValue(DAndOConfig.NetWorkSection, DAndOConfig.FWQSection, this.textBoxFWQ.Text.Trim());
                iniManager.iniWriteValue(DAndOConfig.NetWorkSection, DAndOConfig.FWQPortSection, this.textBoxFWQPort.Text.Trim());
                Window msg = new ZenrarenControlComponentLib.Windows.Public.MessageAlert(ZenrarenControlComponentLib.Windows.Public.MessageAlert.MessageAlertType.CSAlertInfo, "提示", "保存成功");
                msg.Owner = this;
                msg.ShowDialog();
                this.textBoxFWQ.Focus();
            }
            else
            {
                Window msg = new ZenrarenControlComponentLib.Windows.Public.MessageAlert(ZenrarenControlComponentLib.Windows.Public.MessageAlert.MessageAlertType.CSAlertInfo, "提示", "保存失败");
                msg.Owner = this;
                msg.ShowDialog();
                this.textBoxFWQ.Focus();
            }
        }
        #endregion

        #region 初始化界面
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //获取服务器IP地址
            try
            {
                string ip = GetIP();
                this.textBoxFWQ.Text = ip;

                string ips = ip.Substring(0, ip.LastIndexOf("."));
                ips += ".1";
                this.textBoxWG.Text = ips;
            }
            catch
            {

            }


            // Created here and then shared with saveInfo and the selection handler.
            iniManager = new IniFileManager(iniPath);
            String jz = iniManager.iniReadValue(DAndOConfig.NetWorkSection, DAndOConfig.JZSection);
            if (!string.IsNullOrEmpty(jz))
            {
                this.textBoxJZ.Text = jz;
            }

            String ym = iniManager.iniReadValue(DAndOConfig.NetWorkSection, DAndOConfig.YMSection);
            if (!string.IsNullOrEmpty(ym))
            {
                this.textBoxYM.Text = ym;
            }

            String wg = iniManager.iniReadValue(DAndOConfig.NetWorkSection, DAndOConfig.WGSection);
            if (!string.IsNullOrEmpty(wg))
            {
                this.textBoxWG.Text = wg;
            }

            string fwq = iniManager.iniReadValue(DAndOConfig.NetWorkSection, DAndOConfig.FWQSection);
            if (!string.IsNullOrEmpty(fwq))
            {
                this.textBoxFWQ.Text = fwq;
            }

            string fwqPort = iniManager.iniReadValue(DAndOConfig.NetWorkSection, DAndOConfig.FWQPortSection);
            if (!string.IsNullOrEmpty(fwqPort))
            {
                this.textBoxFWQPort.Text = fwqPort;
            }

            // Only an exact match with FPSConnectType picks index 1; a missing or any other value
            // falls back to index 0.
            string strType = iniManager.iniReadValue(DAndOConfig.DownloadTypeSection, DAndOConfig.DownloadTypeIndex);
            if (!string.IsNullOrEmpty(strType) && strType == DAndOConfig.FPSConnectType)
            {
                // Setting SelectedIndex raises SelectionChanged when the index actually changes,
                // which writes the matching type back to the ini.
                this.ZenrarenComboBoxDownloadType.SelectedIndex = 1;
            }
            else
            {
                this.ZenrarenComboBoxDownloadType.SelectedIndex = 0;
            }



        }


        #region 获取电脑ip信息
        private string GetIP()
        {
            // Takes the first IPv4 entry in the order DNS returns for this host name; IPv6 entries
            // are skipped, and the fixed fallback address below is returned when no IPv4 entry
            // exists.
            IPHostEntry ipHE = Dns.GetHostEntry(Dns.GetHostName());
            if (ipHE != null)
            {
                foreach (IPAddress _IPAddress in ipHE.AddressList)
                {
                    if (_IPAddress.AddressFamily == AddressFamily.InterNetwork)
                    {
                        return _IPAddress.MapToIPv4().ToString();
                    }
                }

            }
            return "192.168.1.2";
        }
        #endregion
        #endregion


        #region 更改下载模式
        /// <summary>
        /// Saves the mode as soon as the selection changes, without waiting for Confirm; an index
        /// other than 0 or 1, such as -1, writes nothing.
        /// </summary>
        void ZenrarenComboBoxDownloadType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ZenrarenComboBoxDownloadType == null)
            {
                return;
            }
            // Built here when the event fires before Window_Loaded has created the manager, so the
            // write below has a manager to use.
            if (iniManager == null)
            {
                iniManager = new IniFileManager(iniPath);

            }
            if (this.ZenrarenComboBoxDownloadType.SelectedIndex == 1)
            {
                iniManager.iniWriteValue(DAndOConfig.DownloadTypeSection, DAndOConfig.DownloadTypeIndex, DAndOConfig.FPSConnectType);
            }
            if (this.ZenrarenComboBoxDownloadType.SelectedIndex == 0)
            {
                iniManager.iniWriteValue(DAndOConfig.DownloadTypeSection, DAndOConfig.DownloadTypeIndex, DAndOConfig.SourceDownloadType);
            }
        }

        #endregion



    }
}
