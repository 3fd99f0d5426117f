using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using ZENRARENCommonFunction.Core;
using ZENRARENCommonFunction.Log;
using ZenrarenDatabaseEntityFunction;
using ZenrarenDatabaseEntityFunction.BLL.WebUploadRecordManagement;
using ZenrarenBusinessFunction.BLL.CentralSyncSetting;
using ZenrarenDatabaseEntityFunction.BLL.FrontSettingManagement;
using ZenrarenDatabaseEntityFunction.BLL.SystemManagement;
using ZenrarenDatabaseEntityFunction.Common;
using ZenrarenDatabaseEntityFunction.Models.FrontSettingManagement;

namespace ZenrarenDatabaseEntityFunction.BLL.WebUploadRecordManagement
{
    /// <summary>
    /// 上传记录（web_sjscjl）：i_status 0 待上传，1 已上传
    /// </summary>
    public class WebUploadRecordManager
    {
        private static WebUploadRecordManager instance = new WebUploadRecordManager();

        public static WebUploadRecordManager Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// 逐单上传记录并标记已上传；没有记录或被拒绝的单号各记一行错误
        /// </summary>
        public void OperRemoteWebSjscjlNoCheckout(List<string> billNos, ref List<string> errors)
        {
            sys_shop_reg_info shop = SoftShopManagement.Instance.GetShopInfoModel();
            foreach (string billNo in billNos)
            {
                DataTable records = MySqlHelper.QueryTable("SELECT i_id, v_bill_no, v_content FROM web_sjscjl WHERE v_bill_no = @p0 ORDER BY i_id", billNo);
                if (records.Rows.Count == 0)
                {
                    errors.Add(billNo + " 没有上传记录");
                    continue;
                }
                if (shop == null || !UploadRecords(shop.v_shop_no, records.Rows.Cast<DataRow>()))
                {
                    errors.Add(billNo + " 上传失败");
                    continue;
                }
                MySqlHelper.Execute("UPDATE web_sjscjl SET i_status = 1 WHERE v_bill_no = @p0", billNo);
            }
        }

        /// <summary>
        /// 所有待上传记录标记为已上传，返回条数
        /// </summary>
        public int UpdateWebSjscjlSql()
        {
            return MySqlHelper.Execute("UPDATE web_sjscjl SET i_status = 1 WHERE i_status = 0");
        }

        /// <summary>
        /// 定时删除超过保存天数的记录（不返回）
        /// </summary>
        public void DeleteWebSjscjlByTime()
        {
            while (true)
            {
                try
                {
                    DeleteExpiredRecords(DateTime.Now);
                }
                catch (Exception ex)
                {
                    LogHelper.WriteInfoLog(typeof(WebUploadRecordManager), "删除上传记录失败:" + ex.Message);
                }
                Thread.Sleep(TimeSpan.FromHours(1));
            }
        }

        /// <summary>
        /// 删除早于保存天数的记录；未设置天数时不删除
        /// </summary>
        internal int DeleteExpiredRecords(DateTime now)
        {
            decimal days;
            decimal.TryParse(FrontOfficeParameterSettingManager.Instance.GetParameterValueByKey(CentralSyncSettingManager.KeepDays,
                FrontOfficeParameterSettingModel.Key_Common), out days);
            if (days <= 0)
            {
                return 0;
            }
            return MySqlHelper.Execute("DELETE FROM web_sjscjl WHERE dt_create_time < @p0", now.AddDays(-(double)days));
        }

        /// <summary>
        /// 上传所有待上传的单，返回上传成功的单数
        /// </summary>
        internal int UploadPendingRecords()
        {
            List<string> billNos = MySqlHelper.QueryTable("SELECT DISTINCT v_bill_no FROM web_sjscjl WHERE i_status = 0")
                .Rows.Cast<DataRow>().Select(r => r[0].ToString()).ToList();
            List<string> errors = new List<string>();
            OperRemoteWebSjscjlNoCheckout(billNos, ref errors);
            return billNos.Count - errors.Count;
        }

        /// <summary>
        /// 把记录（billno、data）发到网站的上传接口，应答 success 为 "true" 时成功
        /// </summary>
        internal static bool UploadRecords(string storeNo, IEnumerable<DataRow> records)
        {
            JArray data = new JArray(records.Select(r => new JObject
            {
                { "billno", r["v_bill_no"].ToString() },
                { "data", r["v_content"].ToString() }
            }));
            string answer = HttpHelper.GetDataGetHtml(EnvironmentHelper.GetWebURLAddress() + "/api/notifyserver/uploadMemProData",
                "storeno=" + Uri.EscapeDataString(storeNo ?? "") + "&data=" + Uri.EscapeDataString(data.ToString(Newtonsoft.Json.Formatting.None)));
            try
            {
                JObject result = JObject.Parse(answer);
                return result["success"] != null && result["success"].ToString() == "true";
            }
            catch (Exception)
            {
                LogHelper.WriteInfoLog(typeof(WebUploadRecordManager), "上传应答无法解析:" + answer);
                return false;
            }
        }
    }
}

namespace ZenrarenScsyndataLibrary.API.BatchUploadManager
{
    /// <summary>
    /// 批量数据传输
    /// </summary>
    public static class APIBatchUploadData
    {
        private const int BatchSize = 20;

        /// <summary>
        /// 分批上传最近 days 天的记录；应答无法解析或被拒绝时返回 false
        /// </summary>
        public static bool loadBatchUploadData(int days)
        {
            sys_shop_reg_info shop = SoftShopManagement.Instance.GetShopInfoModel();
            if (shop == null)
            {
                return false;
            }
            List<DataRow> records = MySqlHelper.QueryTable("SELECT i_id, v_bill_no, v_content FROM web_sjscjl WHERE dt_create_time >= @p0 ORDER BY i_id",
                DateTime.Now.AddDays(-days)).Rows.Cast<DataRow>().ToList();
            for (int i = 0; i < records.Count; i += BatchSize)
            {
                List<DataRow> batch = records.Skip(i).Take(BatchSize).ToList();
                if (!WebUploadRecordManager.UploadRecords(shop.v_shop_no, batch))
                {
                    return false;
                }
                MySqlHelper.Execute("UPDATE web_sjscjl SET i_status = 1 WHERE i_id IN (" + string.Join(",", batch.Select((r, n) => "@p" + n)) + ")",
                    batch.Select(r => r["i_id"]).ToArray());
            }
            return true;
        }
    }
}
