/*
 * Window for forcibly detaching a hand or a room from a guest account and returning it to status
 * 0. Each button handler reads the typed number, loads the record through HandManager or
 * RoomInfoManager, asks the operator to confirm, clears the account link and amounts, saves the
 * record and reports the result in a modal MessageAlert owned by this window. Only a successful
 * save writes a system log entry, which records the old status name and old account number
 * captured before the fields are reset.
 */
using System.Windows;
using System.Windows.Controls;
using ZenrarenControlComponentLib.Windows.Public;
using ZenrarenDatabaseEntityFunction;
using ZenrarenDatabaseEntityFunction.BLL.BaseDataManagement;
using ZenrarenDatabaseEntityFunction.BLL.SystemManagement;

namespace DraneTix.Views.RepairView
{
    /// <summary>
    /// RepaieDataView.xaml 的交互逻辑
    /// </summary>
    public partial class RepaieDataView: ZenrarenControlComponentLib.Template.WindowBase
    {
        public RepaieDataView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Handles the hand-number button; whitespace-only input is rejected before any database
        /// lookup.
        /// </summary>
        private void BtnConfirmHand_Click(object sender, RoutedEventArgs e)
        {
            string handNo = textBoxHand.InputValue.Trim();
            if (string.IsNullOrWhiteSpace(handNo))
            {
                MessageAlert msg1 = new MessageAlert(0, "错误提示", "请输入手牌号，查询后再操作。")
                {
                    Owner = this
                };
                msg1.ShowDialog();
                return;
            }

            string oldStatusName = "";
            string oldGuestRoomNo = "";

            base_hand_info handModel = HandManager.Instance.GetHandInfoModelByNo(handNo);

            // An unknown number gives null and the handler ends with no message.
            if (handModel != null)
            {
                MessageAlert msg = new MessageAlert(2, "操作提示", "源数据" + handModel.v_no + "读取成功。【强制解挂】后，将会从挂账宾客账号中移除，此操作不可恢复，确定要执行强制解挂操作嘛？")
                {
                    Owner = this
                };
                msg.ShowDialog();
                // Leaving the confirmation without choosing yes leaves the record untouched.
                if (!msg.YesBtnSelected) return;

                // Status names are taken before i_status is reset so the log can show the prior
                // state; a status outside 0 to 3 leaves the name empty in the log.
                switch (handModel.i_status)
                {
                    case 0:
                        oldStatusName = "正常";
                        break;
                    case 1:
                        oldStatusName = "庄家";
                        break;
                    case 2:
                        oldStatusName = "挂失";
                        break;
                    case 3:
                        oldStatusName = "注销";
                        break;
                }

                // The old account number is likewise kept before v_dd_no is cleared.
                oldGuestRoomNo = handModel.v_dd_no;

                // Besides status and account link, the amounts, room references and the group and
                // room numbers are all zeroed or emptied, so the hand keeps no leftover link to a
                // room.
                handModel.i_status = 0;
                handModel.v_dd_no = "";
                handModel.f_dd_money = 0;
                handModel.f_room_money = 0;
                handModel.i_room_pk = 0;
                handModel.i_guest_room_pk = 0;
                handModel.v_zuhao_no = "";
                handModel.v_room_no = "";

                // The log entry is written only when UpdateHand reports success; on failure only
                // the error alert is shown.
                if (HandManager.Instance.UpdateHand(handModel))
                {
                    msg = new MessageAlert(0, "操作提示", "手牌：" + handModel.v_no + "修理操作成功！");

                    // 写入日志
                    LoggerAndDataBackupManager.Instance.AddSystemLog(1, 0, "手牌强制解挂", "手牌：" + handModel.v_no + "从状态【" + oldStatusName + "】强制解挂修改为【正常】状态，从原挂账宾客账号【" + oldGuestRoomNo + "】移除。", 0);
                }
                else
                {
                    msg = new MessageAlert(0, "错误提示", "手牌：" + handModel.v_no + "修理操作失败，请检查连接的数据库。");
                }     
                // Owner is set after either branch so the result alert stays over this window.
                msg.Owner = this;
                msg.ShowDialog();
            }
        }

        /// <summary>
        /// Handles the room-number button in the same pattern as the hand handler, with the room's
        /// own set of status names.
        /// </summary>
        private void BtnConfirmRoom_Click(object sender, RoutedEventArgs e)
        {
            string roomNo = textBoxRoom.InputValue.Trim();
            if (string.IsNullOrWhiteSpace(roomNo))
            {
                MessageAlert msg1 = new MessageAlert(0, "错误提示", "请输入房间号，查询后再操作。")
                {
                    Owner = this
                };
                msg1.ShowDialog();
                if (!msg1.YesBtnSelected) return;
            }

            string oldStatusName = "";
            string oldGuestRoomNo = "";

            base_room_Info roomModel = RoomInfoManager.Instance.GetRoomInfoModel(roomNo);

            // A null lookup ends the handler with no message.
            if (roomModel != null)
            {
                // Unlike the hand handler, names are mapped before the confirmation; statuses 0 to
                // 6 have names, any other leaves the name empty.
                switch (roomModel.i_status)
                {
                    case 0:
                        oldStatusName = "正常";
                        break;
                    case 1:
                        oldStatusName = "庄家";
                        break;
                    case 2:
                        oldStatusName = "酒店客占";
                        break;
                    case 3:
                        oldStatusName = "酒店维修";
                        break;
                    case 4:
                        oldStatusName = "住客适退";
                        break;
                    case 5:
                        oldStatusName = "挂失";
                        break;
                    case 6:
                        oldStatusName = "注销";
                        break;
                }

                MessageAlert msg = new MessageAlert(2, "操作提示", "源数据" + roomModel.v_no + "[" + roomModel.v_name +"]读取成功。【强制解挂】后，将会从挂账宾客账号中移除，此操作不可恢复，确定要执行强制解挂操作嘛？")
                {
                    Owner = this
                };
                msg.ShowDialog();
                if (!msg.YesBtnSelected) return;

                oldGuestRoomNo = roomModel.v_dd_no;

                // Only status, account link and account amount are reset here; all other room
                // fields keep their values.
                roomModel.i_status = 0;
                roomModel.v_dd_no = "";
                roomModel.f_dd_money = 0;
                // A log entry is written only when UpdateRoomInfo returns true.
                if (RoomInfoManager.Instance.UpdateRoomInfo(roomModel))
                {
                    msg = new MessageAlert(0, "操作提示", "房间：" + roomModel.v_no + "[" + roomModel.v_name + "]修理操作成功！");

                    // 写入日志
                    LoggerAndDataBackupManager.Instance.AddSystemLog(1, 0, "手牌强制解挂", "房间：" + roomModel.v_no + "从状态【" + oldStatusName + "】强制解挂修改为【正常】状态，从原挂账宾客账号【" + oldGuestRoomNo + "】移除。", 0);
                }
                else
                {
                    msg = new MessageAlert(0, "操作提示", "房间：" + roomModel.v_no + "[" + roomModel.v_name + "]修理操作失败，请检查连接的数据库。");
                }
                msg.Owner = this;
                msg.ShowDialog();
            }
        }
    }
}
