/*
 * A maintenance window whose buttons each do one independent job: run the typed script through
 * MySqlHelper, pass it to CEncoder.Decode, close database connections, mark records through
 * WebUploadRecordManager, or fetch bill numbers for the current shop from the web service and hand
 * them to that manager. Handlers share only the script box tbxScript and the result box tbxResult,
 * and each writes its outcome into tbxResult by replacing the earlier text.
 */
using System;
using System.Collections.Generic;
using ZenrarenDatabaseEntityFunction.Common;
using ZenrarenDatabaseEntityFunction.BLL.WebUploadRecordManagement;
using ZENRARENCommonFunction.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Windows;
using System.Diagnostics;
using ZenrarenControlComponentLib.Windows.Public;
using System.Timers;
using ZenrarenDatabaseEntityFunction.BLL.SystemManagement;

namespace DraneTix.Views
{
    /// <summary>
    /// QueryEditView.xaml 的交互逻辑
    /// </summary>
    public partial class QueryEditView : ZenrarenControlComponentLib.Template.WindowBase
    {
        public QueryEditView()
        {
            InitializeComponent();
        }

        private void btnExecute_Click(object sender, RoutedEventArgs e)
        {
            MySqlHelper mysql = new MySqlHelper();
            string script = tbxScript.Text.Trim();
            // Whatever string ExecCustomizeCommand returns is shown unchanged, so this is the only
            // feedback the user gets about the script.
            string error = mysql.ExecCustomizeCommand(script);
            tbxResult.Text = error;
        }

        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            tbxScript.Clear();
        }

        private void btnCancle_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnDecode_Click(object sender, RoutedEventArgs e)
        {
            string script = tbxScript.Text.Trim();
            // Empty or whitespace-only input leaves the result box as it was rather than clearing
            // it.
            if (!string.IsNullOrWhiteSpace(script))
            {
                string decoded = ZENRARENCommonFunction.Common.CEncoder.Decode(script);
                tbxResult.Text = decoded;
            }
        }

        /// <summary>
        /// 网站地址，见 EnvironmentHelper.GetWebURLAddress
        /// </summary>
        public static string GetWebURLAddress()
        {
            return EnvironmentHelper.GetWebURLAddress();
        }

        private void btnOper_Click(object sender, RoutedEventArgs e)
        {
            List<string> billnos = new List<string>();
            string url = GetWebURLAddress();
            ZenrarenDatabaseEntityFunction.sys_shop_reg_info reginfo = SoftShopManagement.Instance.GetShopInfoModel();
            // Without shop registration info or a shop number, the handler returns before any
            // request and tbxResult keeps its previous text.
            if (reginfo == null || string.IsNullOrEmpty(reginfo.v_shop_no))
            {
                return;
            }
            string storeno = reginfo.v_shop_no;
            // The shop number is appended to the query string as-is, with no URL encoding.
            url = url + "/api/notifyserver/getMemProNotify?storeno=" + storeno;
            string jsondata = HttpHelper.GetDataGetHtml(url, null);
            if (!string.IsNullOrEmpty(jsondata))
            {
                JObject o = (JObject)JsonConvert.DeserializeObject(jsondata);
                // The success field is compared against the exact string "true". The data field is
                // read as JSON text and parsed again, and its notify_data field is parsed a third
                // time into an array. The string form of each array element becomes one bill
                // number.
                if (o != null && o["success"].ToString() == "true" && o["data"] != null)
                {
                    JObject m = (JObject)JsonConvert.DeserializeObject(o["data"].ToString());
                    if (m != null && m["notify_data"] != null)
                    {
                        JArray jarray = (JArray)JsonConvert.DeserializeObject(m["notify_data"].ToString());
                        if (jarray != null && jarray.Count > 0)
                        {
                            foreach (var jobj in jarray)
                            {
                                billnos.Add(jobj.ToString());
                            }
                        }
                    }
                }
            }

            string hxList = "";
            string uploadErrorList = "";
            // The upload manager is only called when at least one bill number came back. It fills
            // errors through the ref parameter, and any entries there are treated as failures.
            if (billnos != null && billnos.Count > 0)
            {
                List<string> errors = new List<string>();
                WebUploadRecordManager.Instance.OperRemoteWebSjscjlNoCheckout(billnos, ref errors);
                if (errors != null && errors.Count > 0)
                {
                    foreach (var er in errors)
                    {
                        uploadErrorList += er + "\r";
                        Console.WriteLine(DateTime.Now.ToString() + "上传集团单失败" + er);
                    }
                }
                else
                {
                    Console.WriteLine(DateTime.Now.ToString() + "上传集团单成功");
                }

            }
            // Every fetched bill number is listed, whether or not its upload failed, one per
            // carriage return.
            foreach (var item in billnos)
            {
                hxList += item + "\r";
            }

            tbxResult.Text = "核销列表如下：\r" + hxList + "\r\r\r";
            // The failure list is appended after the write-off list, so both appear together even
            // when one of them is empty.
            tbxResult.Text = tbxResult.Text + "\r\r\r\r上传失败的列表如下：\r" +  uploadErrorList + "\r\r\r";
        }

        private void btnClearConns_Click(object sender, RoutedEventArgs e)
        {
            MySqlHelper mysql = new MySqlHelper();
            mysql.CloseAllConection();
        }

        private void btnOperNoCheck_Click(object sender, RoutedEventArgs e)
        {
            // This path does not contact the web service; it shows the count returned by
            // UpdateWebSjscjlSql.
            int result = WebUploadRecordManager.Instance.UpdateWebSjscjlSql();
            tbxResult.Text = "核销成功：" + result.ToString();
        }
    }
}
