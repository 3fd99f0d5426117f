/*
 * Shows a shop's cloud data backups in a window and lets the user download one as a zip, restore
 * one into the local MySQL database, or publish the current version record. On load, the window
 * checks the shop registration and then lists backups through OSSClientHelper. The download
 * buttons share OnDownloadProgress, and the isSaveOnly flag tells it whether to stop after saving
 * or to unzip and restore. A restore finishes in OnRestoreCompleted, which the restore helper
 * calls through a static handler slot.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Threading;
using ZenrarenControlComponentLib.Template;
using ZenrarenControlComponentLib.Windows.Public;
using ZenrarenDatabaseEntityFunction;
using ZenrarenDatabaseEntityFunction.BLL.App;
using ZenrarenDatabaseEntityFunction.BLL.SystemManagement;
using ZenrarenDatabaseEntityFunction.Common;
using ZenrarenDatabaseEntityFunction.VersionManager;
using ZenrarenMemProLocalServerLib.StaticVariables;
using ZENRARENCommonFunction.Common;

namespace DraneTix.Views
{
	public partial class CloudDataView : WindowBase
	{
		/// <summary>
		/// ossDataPath starts empty and is filled only once LoadCloudData finds backups, so until
		/// then BtnResetVersion_Click uploads to an empty path.
		/// </summary>
		public CloudDataView()
		{
			this.ossDataPath = "";
			this.InitializeComponent();
		}

		/// <summary>
		/// Raises a change notification so the bound list selection and the download handlers see
		/// the same item, which stays null until the user picks one.
		/// </summary>
		public OSSFileInfo SelectedOSSFileInfo
		{
			get
			{
				return this.selectedOSSFileInfo;
			}
			set
			{
				this.selectedOSSFileInfo = value;
				base.OnPropertyChanged("SelectedOSSFileInfo");
			}
		}

		/// <summary>
		/// Needs a registration with an enterprise id or a shop number; otherwise nothing is listed
		/// and the version labels stay unset.
		/// </summary>
		private void LoadCloudData()
		{
			sys_shop_reg_info shopInfoModel = SoftShopManagement.Instance.GetShopInfoModel();
			if (shopInfoModel != null && (!string.IsNullOrEmpty(shopInfoModel.v_enterprise_id) || !string.IsNullOrEmpty(shopInfoModel.v_shop_no)))
			{
				// The prefix is enterprise id, "/", shop number, "/data/", then the current time
				// as 14 digits (yyyyMMddHHmmss). It is passed with the number 10 to GetOSSFiles.
				string key_prefix = shopInfoModel.v_enterprise_id + "/" + shopInfoModel.v_shop_no + "/data/" + DateTime.Now.ToString("yyyyMMddHHmmss");
				List<OSSFileInfo> ossFiles = OSSClientHelper.GetOSSFiles(10, key_prefix);
                // The collection is replaced as a whole, so the OSSFileInfos setter raises its
                // notification and the list rebinds.
                OSSFileInfos = new System.Collections.ObjectModel.ObservableCollection<OSSFileInfo>(ossFiles);
				if (ossFiles == null || ossFiles.Count == 0)
				{
					MessageAlert messageAlert = new MessageAlert(0, "提示", "获取到的历史数据为空！");
					messageAlert.Owner = this;
					messageAlert.ShowDialog();
					return;
				}
				// The enterprise and shop folder built here is also the upload target used by
				// BtnResetVersion_Click.
				this.ossDataPath = shopInfoModel.v_enterprise_id + "/" + shopInfoModel.v_shop_no + "/";
				string key_file = this.ossDataPath + "/BossVersion.json";
				// The version model is cached in dataBackupModel, and BtnResetVersion_Click later
				// changes it and uploads it again.
				this.dataBackupModel = OSSClientHelper.GetOSSDataBackModel(key_file);
				if (this.dataBackupModel != null)
				{
					this.lbCloudVersion.Content = "云端版本:" + this.dataBackupModel.CloudVersion;
				}
				sys_connection connDate = StartupMangerment.GetConnDate();
				if (connDate != null && !string.IsNullOrEmpty(connDate.v_db_version))
				{
					this.lbLocalVersion.Content = "本地版本:" + connDate.v_db_version;
				}
			}
		}

		/// <summary>
		/// Each rejection shows an alert and closes the window before LoadCloudData runs, so
		/// listing happens only for a count of exactly 1.
		/// </summary>
		private void CloudDataView_Loaded(object sender, RoutedEventArgs e)
		{
			sys_shop_reg_info shopInfoModel = SoftShopManagement.Instance.GetShopInfoModel();
			if (shopInfoModel == null)
			{
				MessageAlert messageAlert = new MessageAlert(0, "提示", "获取店铺信息失败!");
				messageAlert.Owner = this;
				messageAlert.ShowDialog();
				base.Close();
				return;
			}
			// A count of 2 gets its own message. Every other value except 1, including the 0
			// returned on any parse failure, gets the second message.
			int branchShopCount = this.GetBranchShopCount(shopInfoModel);
			if (branchShopCount == 2)
			{
				MessageAlert messageAlert = new MessageAlert(0, "提示", "此功能不支持多店版!");
				messageAlert.Owner = this;
				messageAlert.ShowDialog();
				base.Close();
				return;
			}
			if (branchShopCount != 1)
			{
				MessageAlert messageAlert = new MessageAlert(0, "提示", "此功能仅在总部服务器下可使用！");
				messageAlert.Owner = this;
				messageAlert.ShowDialog();
				base.Close();
				return;
			}
			this.LoadCloudData();
		}

		/// <summary>
		/// Decodes the registration code and reads BranchShopCount from it as JSON. For example, a
		/// decoded {"BranchShopCount":1} returns 1. Empty text or "{}" returns 0. A missing key
		/// makes the indexer return null, so ToString throws, the empty catch swallows it, and 0 is
		/// returned.
		/// </summary>
		private int GetBranchShopCount(sys_shop_reg_info m)
		{
			int result = 0;
			try
			{
				string text = CEncoder.Decode(m.v_reg_code);
				if (!string.IsNullOrEmpty(text) && text != "{}")
				{
					JObject jobject = (JObject)JsonConvert.DeserializeObject(text);
					if (jobject != null)
					{
						int.TryParse(jobject["BranchShopCount"].ToString(), out result);
					}
				}
			}
			catch
			{
			}
			return result;
		}

		private void BtnDownloadRecovery_Click(object sender, RoutedEventArgs e)
		{
			if (this.SelectedOSSFileInfo == null)
			{
				MessageAlert messageAlert = new MessageAlert(0, "提示", "请选择时间点");
				messageAlert.Owner = this;
				messageAlert.ShowDialog();
				return;
			}
			// The mask is shown and all three buttons are disabled until OnDownloadProgress
			// reports failure or completion, so a second download cannot start meanwhile.
			this.loadingMask.Visibility = Visibility.Visible;
			this.isSaveOnly = false;
			this.btnDownload.IsEnabled = false;
			this.btnDownloadRescovery.IsEnabled = false;
			this.btnResetVersion.IsEnabled = false;
			string text = Path.Combine(Path.GetTempPath(), "NornefenTempData");
			if (!Directory.Exists(text))
			{
				Directory.CreateDirectory(text);
			}
			// A subfolder named down to ten-thousandths of a second keeps each run's zip apart
			// from earlier runs.
			text = Path.Combine(text, DateTime.Now.ToString("yyyyMMddHHmmssffff"));
			if (!Directory.Exists(text))
			{
				Directory.CreateDirectory(text);
			}
			this.loadingMask.TextBlockShowText.Text = "下载数据中…";
			string fileCachePath = Path.Combine(text, this.SelectedOSSFileInfo.FileName + ".zip");
			// The same progress handler serves both download buttons. Setting isSaveOnly to false
			// above sends completion into the unzip-and-restore branch.
			OSSClientHelper.DownloadCallBackDelegate downloadCallBack = new OSSClientHelper.DownloadCallBackDelegate(this.OnDownloadProgress);
			OSSClientHelper.DownloadOSSFile(this.SelectedOSSFileInfo.FileKey, fileCachePath, downloadCallBack);
		}

		private void BtnDownload_Click(object sender, RoutedEventArgs e)
		{
			if (this.SelectedOSSFileInfo == null)
			{
				MessageAlert messageAlert = new MessageAlert(0, "提示", "请选择时间点");
				messageAlert.Owner = this;
				messageAlert.ShowDialog();
				return;
			}
			SaveFileDialog saveFileDialog = new SaveFileDialog
			{
				DefaultExt = ".zip",
				Filter = "Zip Archieves (.zip)|*.zip",
				FilterIndex = 1
			};
			// ShowDialog returns a nullable bool, so only an explicit false (cancel) skips the
			// download.
			if (saveFileDialog.ShowDialog() != false)
			{
				this.loadingMask.Visibility = Visibility.Visible;
				this.isSaveOnly = true;
				this.btnDownload.IsEnabled = false;
				this.btnDownloadRescovery.IsEnabled = false;
				this.btnResetVersion.IsEnabled = false;
				OSSClientHelper.DownloadCallBackDelegate downloadCallBack = new OSSClientHelper.DownloadCallBackDelegate(this.OnDownloadProgress);
				OSSClientHelper.DownloadOSSFile(this.SelectedOSSFileInfo.FileKey, saveFileDialog.FileName, downloadCallBack);
			}
		}

		private void BtnResetVersion_Click(object sender, RoutedEventArgs e)
		{
			// A type 1 alert offers a yes choice, and nothing changes unless YesBtnSelected is
			// true.
			MessageAlert messageAlert = new MessageAlert(1, "提示", "设置当前版本?")
			{
				Owner = this
			};
			messageAlert.ShowDialog();
			if (!messageAlert.YesBtnSelected)
			{
				return;
			}
			if (this.dataBackupModel == null)
			{
				this.dataBackupModel = new DataBaseBackupModel();
			}
			this.dataBackupModel.CleintVersion = PublicVariables.VersionManage.CurrentVersion;
			if (this.dataBackupModel == null || string.IsNullOrEmpty(this.dataBackupModel.CloudVersion))
			{
				this.dataBackupModel.CloudVersion = "1.0.0.0";
			}
			this.dataBackupModel.LocalVersion = this.dataBackupModel.CloudVersion;
			string json = JsonConvert.SerializeObject(this.dataBackupModel);
			// The JSON is written first to the per-edition folder from GetSoftwareVersionPath and
			// then uploaded from there. The local file is overwritten, not appended, because
			// append is false.
			Directory.CreateDirectory(CloudDataView.GetSoftwareVersionPath());
			string versionFile = Path.Combine(CloudDataView.GetSoftwareVersionPath(), "BossVersion.json");
			StreamWriter streamWriter = new StreamWriter(versionFile, false, Encoding.Default);
			streamWriter.WriteLine(json);
			streamWriter.Close();
			// Only a successful upload updates the stored connection version and the labels. A
			// failed upload leaves the local JSON file written but shows the failure alert.
			if (OSSClientHelper.UploadFileToOSS(versionFile, this.ossDataPath))
			{
				sys_connection connDate = StartupMangerment.GetConnDate();
				if (connDate != null)
				{
					if (this.dataBackupModel == null || string.IsNullOrEmpty(this.dataBackupModel.CloudVersion))
					{
						connDate.v_db_version = "1.0.0.0";
					}
					else
					{
						connDate.v_db_version = this.dataBackupModel.CloudVersion;
					}
					StartupMangerment.UpdateConnMySql(connDate);
				}
				this.lbCloudVersion.Content = "云端版本:" + this.dataBackupModel.CloudVersion;
				this.lbLocalVersion.Content = "本地版本:" + this.dataBackupModel.LocalVersion;
				return;
			}
			MessageAlert messageAlert2 = new MessageAlert(0, "提示", "设置版本失败!");
			messageAlert2.Owner = this;
			messageAlert2.ShowDialog();
		}

		/// <summary>
		/// A negative progress value means failure and 100 or more means done. Values in between do
		/// nothing. The work is queued on the application dispatcher, so the buttons and alerts are
		/// touched on the UI thread whichever thread reports progress.
		/// </summary>
		private void OnDownloadProgress(string key, string localFile, decimal progress)
		{
			Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(delegate()
			{
				if (progress < 0m)
				{
					MessageAlert messageAlert = new MessageAlert(0, "提示", "下载数据失败!");
					messageAlert.Owner = this;
					messageAlert.ShowDialog();
					this.isSaveOnly = false;
					this.btnDownload.IsEnabled = true;
					this.btnDownloadRescovery.IsEnabled = true;
					this.btnResetVersion.IsEnabled = true;
					this.loadingMask.Visibility = Visibility.Hidden;
					return;
				}
				// Buttons come back on here, but on the restore path the loading mask stays
				// visible until OnRestoreCompleted or the missing-file branch hides it.
				if (progress >= 100m)
				{
					this.btnDownload.IsEnabled = true;
					this.btnDownloadRescovery.IsEnabled = true;
					this.btnResetVersion.IsEnabled = true;
					if (this.isSaveOnly)
					{
						MessageAlert messageAlert = new MessageAlert(0, "下载成功", "保存到:");
						messageAlert.Owner = this;
						messageAlert.ShowDialog();
						this.loadingMask.Visibility = Visibility.Hidden;
						return;
					}
					// Extraction gets its own new timestamped folder, separate from the one that
					// holds the downloaded zip.
					string text = Path.Combine(Path.GetTempPath(), "NornefenTempData");
					if (!Directory.Exists(text))
					{
						Directory.CreateDirectory(text);
					}
					text = Path.Combine(text, DateTime.Now.ToString("yyyyMMddHHmmssffff"));
					if (!Directory.Exists(text))
					{
						Directory.CreateDirectory(text);
					}
					SharpZipHelper.UnZip(localFile, text, true);
					string dumpFile = "";
					// Only top-level files are searched, and the first path GetFiles returns is
					// treated as the dump. An empty folder leaves dumpFile as "", which File.Exists
					// rejects.
					string[] files = Directory.GetFiles(text);
					if (files != null && files.Length != 0)
					{
						dumpFile = files.FirstOrDefault();
					}
					if (!File.Exists(dumpFile))
					{
						MessageAlert messageAlert2 = new MessageAlert(0, "提示", "从云端下载的数据包中没有找到数据文件!");
						messageAlert2.Owner = this;
						messageAlert2.ShowDialog();
						this.loadingMask.Visibility = Visibility.Hidden;
						return;
					}
					// The completion handler is assigned before ExecRestoreDB starts, so the
					// result reaches this window. It is a single static slot, and each restore
					// replaces the previous handler; OnRestoreCompleted clears it.
					MySqlDataBaseHelper.RevertDBCallBackHandle = new MySqlDataBaseHelper.RevertCallBackDelegate(this.OnRestoreCompleted);
					MySqlDataBaseHelper.ExecRestoreDB(dumpFile);
				}
			}));
		}

		/// <summary>
		/// May be called from outside the UI thread, so the UI work is queued on this window's
		/// dispatcher.
		/// </summary>
		private void OnRestoreCompleted(bool success)
		{
			// The handler is cleared, so the static slot keeps no closed window.
			MySqlDataBaseHelper.RevertDBCallBackHandle = null;
			base.Dispatcher.BeginInvoke(new Action(delegate()
			{
				this.loadingMask.Visibility = Visibility.Hidden;
				// A successful restore updates the database, removes the state cleared by
				// DeleteBossState, and closes the window. A failure only shows an alert and leaves
				// the window open for another try.
				if (success)
				{
					new MessageAlert(0, "提示", "恢复数据成功")
					{
						Owner = this
					}.ShowDialog();
					MySqlDataBaseHelper.UpdateDatabase(true);
					MySqlDataBaseHelper.DeleteBossState();
					this.Close();
					return;
				}
				new MessageAlert(0, "提示", "恢复数据失败")
				{
					Owner = this
				}.ShowDialog();
			}));
		}

		/// <summary>
		/// Maps the current soft edition to a version folder under the database path. Any edition
		/// not listed keeps the same folder as BossStandard.
		/// </summary>
		private static string GetSoftwareVersionPath()
		{
			string result = Path.Combine(EfConstantHelper.GetDBPath(), "Boss", "SoftwareVersions", "1.0.0.0");
			switch (PublicVariables.VersionManage.CurrentSoftVersion)
			{
			case SoftVersionType.BossStandard:
				result = Path.Combine(EfConstantHelper.GetDBPath(), "Boss", "SoftwareVersions", "1.0.0.0");
				break;
			case SoftVersionType.BossShopEdition:
				result = Path.Combine(EfConstantHelper.GetDBPath(), "Boss", "SoftwareVersions", "01.08.17.07");
				break;
			case SoftVersionType.BossHeadQuarters:
				result = Path.Combine(EfConstantHelper.GetDBPath(), "Boss", "SoftwareVersions", "01.08.17.09");
				break;
			case SoftVersionType.BossFlagship:
				result = Path.Combine(EfConstantHelper.GetDBPath(), "Boss", "SoftwareVersions", "02.00.02.03");
				break;
			case SoftVersionType.BossProjectCode:
				result = Path.Combine(EfConstantHelper.GetDBPath(), "Boss", "SoftwareVersions", "01.08.17.11");
				break;
			case SoftVersionType.MYF:
				result = Path.Combine(EfConstantHelper.GetDBPath(), "Boss", "SoftwareVersions", "MYF_1.0.0.0");
				break;
			}
			return result;
		}

		/// <summary>
		/// Bound as the list source, and LoadCloudData sets it before checking whether the result
		/// is empty.
		/// </summary>
		public ObservableCollection<OSSFileInfo> OSSFileInfos
		{
			get
			{
				return this.ossFileInfos;
			}
			set
			{
				this.ossFileInfos = value;
				base.OnPropertyChanged("OSSFileInfos");
			}
		}

		private OSSFileInfo selectedOSSFileInfo;

		private DataBaseBackupModel dataBackupModel;

		private string ossDataPath;

		private ObservableCollection<OSSFileInfo> ossFileInfos;

		/// <summary>
		/// Set by each download button before it starts, and read when progress reaches 100 to pick
		/// between only saving and restoring.
		/// </summary>
		private bool isSaveOnly = false;
	}
}
