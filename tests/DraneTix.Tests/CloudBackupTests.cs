/*
 * Exercises the cloud backup steps of the data view against the file-backed storage helper and the
 * shared test database. StoreBackup writes zipped dumps straight into the storage folder and
 * returns their keys. Download waits on the background download until its final progress value,
 * and Restore waits on the static restore callback. The folder built here must be the one the
 * helper resolves keys starting with E1/ to, so the byte-for-byte check after a download only
 * holds when the OSSRoot setting names the OSS folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json;
using ZENRARENCommonFunction.Common;
using ZenrarenDatabaseEntityFunction;
using ZenrarenDatabaseEntityFunction.BLL.App;
using ZenrarenDatabaseEntityFunction.Common;
using Xunit;

namespace DraneTix.Tests
{
    /// <summary>
    /// Joining the Database collection shares the one DatabaseFixture server, and xUnit never runs
    /// two classes of one collection at the same time, so these tests do not overlap on the shared
    /// rows, version files or static callbacks.
    /// </summary>
    [Collection("Database")]
    public class CloudBackupTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets these folders made in the
        /// constructor and removed in Dispose; the GUID keeps temporary folders of parallel runs
        /// apart.
        /// </summary>
        private readonly string _OssFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "OSS", "E1");
        private readonly string _TempFolder = Path.Combine(Path.GetTempPath(), "zrcloud" + Guid.NewGuid().ToString("N"));

        public CloudBackupTests()
        {
            Directory.CreateDirectory(Path.Combine(_OssFolder, "S1", "data"));
            Directory.CreateDirectory(_TempFolder);
        }

        public void Dispose()
        {
            // Removing the whole E1 folder also takes away the version file uploaded under E1/S1/
            // by the version test.
            Directory.Delete(_OssFolder, true);
            Directory.Delete(_TempFolder, true);
        }

        /// <summary>
        /// Stores a backup zip holding one dump file in the cloud, under the shop's data folder.
        /// </summary>
        private string StoreBackup(string name, string dump)
        {
            // The file name without .zip is the timestamp that GetOSSFiles compares, and the
            // single entry backup.sql is what the restore test later takes as the dump.
            using (ZipOutputStream zip = new ZipOutputStream(File.Create(Path.Combine(_OssFolder, "S1", "data", name + ".zip"))))
            {
                zip.PutNextEntry(new ZipEntry("backup.sql"));
                byte[] bytes = Encoding.UTF8.GetBytes(dump);
                zip.Write(bytes, 0, bytes.Length);
            }
            return "E1/S1/data/" + name + ".zip";
        }

        /// <summary>
        /// Downloads as CloudDataView does and returns the progress values reported.
        /// </summary>
        private static List<decimal> Download(string key, string localFile)
        {
            List<decimal> progress = new List<decimal>();
            // The download runs on a task, so the callback signals this event on either final
            // value: -1 for failure or 100 for completion. The list is filled on the worker thread
            // and only read after the wait returns.
            ManualResetEvent done = new ManualResetEvent(false);
            OSSClientHelper.DownloadOSSFile(key, localFile, (k, file, value) =>
            {
                progress.Add(value);
                if (value < 0 || value >= 100)
                {
                    done.Set();
                }
            });
            // A download that never reports a final value fails the test after ten seconds instead
            // of hanging it.
            Assert.True(done.WaitOne(10000));
            return progress;
        }

        [Fact]
        public void LoadCloudData_ListsTheBackupsUpToNow_NewestFirst_AtMostTen()
        {
            // Stores one name for the first day of each of twelve months and one name far in the
            // future. With the prefix ending in the current timestamp, the future name sorts above
            // the bound and is dropped. The twelve left sort newest first, and Take(10) keeps
            // months 12 down to 3, which are the first and tenth items asserted. This holds only
            // while the clock is past the last monthly name.
            for (int i = 1; i <= 12; i++)
            {
                StoreBackup("2025" + i.ToString("00") + "01000000", "");
            }
            StoreBackup("20991231000000", "");

            string prefix = "E1/S1/data/" + DateTime.Now.ToString("yyyyMMddHHmmss");
            List<OSSFileInfo> files = OSSClientHelper.GetOSSFiles(10, prefix);

            Assert.Equal(10, files.Count);
            Assert.Equal("20251201000000", files[0].FileName);
            Assert.Equal("E1/S1/data/20251201000000.zip", files[0].FileKey);
            Assert.Equal("20250301000000", files[9].FileName);
            // A shop folder that does not exist gives an empty list rather than an exception.
            Assert.Empty(OSSClientHelper.GetOSSFiles(10, "E1/S2/data/" + DateTime.Now.ToString("yyyyMMddHHmmss")));
            // No version file has been stored yet, so the helper returns a new empty model, whose
            // CloudVersion is null.
            Assert.Null(OSSClientHelper.GetOSSDataBackModel("E1/S1//BossVersion.json").CloudVersion);
        }

        [Fact]
        public void Download_CopiesTheBackupWithProgressTo100_AndAMissingObjectReportsFailure()
        {
            string key = StoreBackup("20250101000000", "SELECT 1;");
            string localFile = Path.Combine(_TempFolder, "saved.zip");

            List<decimal> progress = Download(key, localFile);

            // Only the last value is checked. A file smaller than one buffer is read in a single
            // pass, so the loop reports nothing and only the closing 100 is sent.
            Assert.Equal(100m, progress.Last());
            Assert.Equal(File.ReadAllBytes(Path.Combine(_OssFolder, "S1", "data", "20250101000000.zip")), File.ReadAllBytes(localFile));
            // Opening the missing object throws inside the task, and the catch reports -1. That is
            // the only value sent, because the closing 100 is skipped.
            Assert.Equal(new[] { -1m }, Download("E1/S1/data/missing.zip", Path.Combine(_TempFolder, "missing.zip")));
        }

        [Fact]
        public void DownloadAndRestore_PutsTheDumpIntoTheDatabase_ThenTheVersionFilesGo()
        {
            string key = StoreBackup("20250101000000", "INSERT INTO base_hand_info (v_no) VALUES ('RESTORED1');");
            // A version file is planted under the database path so that the test can check
            // DeleteBossState removes it after the restore.
            string bossFile = Path.Combine(EfConstantHelper.GetDBPath(), "Boss", "SoftwareVersions", "1.0.0.0", "BossVersion.json");
            Directory.CreateDirectory(Path.GetDirectoryName(bossFile));
            File.WriteAllText(bossFile, "{}");

            // CloudDataView.OnDownloadProgress: download, unzip, first file is the dump, restore
            string localFile = Path.Combine(_TempFolder, "backup.zip");
            Assert.Equal(100m, Download(key, localFile).Last());
            string unzipped = Path.Combine(_TempFolder, "unzipped");
            Directory.CreateDirectory(unzipped);
            SharpZipHelper.UnZip(localFile, unzipped, true);
            // The zip holds only backup.sql, so the first file in the unzip folder is the dump.
            string dump = Directory.GetFiles(unzipped).FirstOrDefault();
            Assert.True(Restore(dump));

            // The inserted row proves that the dump's statement ran against the shared database.
            Assert.Equal(1L, Convert.ToInt64(DatabaseFixture.Scalar("SELECT COUNT(*) FROM base_hand_info WHERE v_no = 'RESTORED1'")));
            Assert.True(MySqlDataBaseHelper.UpdateDatabase(true));
            MySqlDataBaseHelper.DeleteBossState();
            Assert.False(File.Exists(bossFile));

            // Overwriting the unzipped dump with text that is not SQL makes the same restore path
            // report false through the callback.
            File.WriteAllText(dump, "NOT SQL;");
            Assert.False(Restore(dump));
        }

        /// <summary>
        /// ExecRestoreDB reports only through the static RevertDBCallBackHandle, so the handler is
        /// assigned before the call. After the wait succeeds, result holds the reported outcome, so
        /// Value has a value.
        /// </summary>
        private static bool Restore(string dump)
        {
            bool? result = null;
            ManualResetEvent done = new ManualResetEvent(false);
            MySqlDataBaseHelper.RevertDBCallBackHandle = success =>
            {
                result = success;
                done.Set();
            };
            MySqlDataBaseHelper.ExecRestoreDB(dump);
            Assert.True(done.WaitOne(30000));
            return result.Value;
        }

        [Fact]
        public void SetCurrentVersion_StoresTheVersionFileInTheCloud_AndTheConnectionVersionFollows()
        {
            // CloudDataView.BtnResetVersion_Click with the cloud holding no version yet
            string ossDataPath = "E1/S1/";
            // ossDataPath already ends in a slash, so the key becomes E1/S1//BossVersion.json.
            // That is the same file UploadFileToOSS writes for folder E1/S1/, as the read-back
            // below shows.
            DataBaseBackupModel model = OSSClientHelper.GetOSSDataBackModel(ossDataPath + "/BossVersion.json");
            model.CleintVersion = ZenrarenMemProLocalServerLib.StaticVariables.PublicVariables.VersionManage.CurrentVersion;
            model.CloudVersion = string.IsNullOrEmpty(model.CloudVersion) ? "1.0.0.0" : model.CloudVersion;
            model.LocalVersion = model.CloudVersion;
            string folder = Path.Combine(EfConstantHelper.GetDBPath(), "Boss", "SoftwareVersions", "1.0.0.0");
            Directory.CreateDirectory(folder);
            string text = Path.Combine(folder, "BossVersion.json");
            File.WriteAllText(text, JsonConvert.SerializeObject(model));

            Assert.True(OSSClientHelper.UploadFileToOSS(text, ossDataPath));
            sys_connection connDate = StartupMangerment.GetConnDate();
            connDate.v_db_version = "1.0.0.0";
            // The connection row's database version is set to the version that was just stored,
            // and the final assertion checks that it reads back.
            Assert.True(StartupMangerment.UpdateConnMySql(connDate));

            DataBaseBackupModel stored = OSSClientHelper.GetOSSDataBackModel(ossDataPath + "/BossVersion.json");
            Assert.Equal(new[] { "1.0.0.0", "1.0.0.0", model.CleintVersion }, new[] { stored.CloudVersion, stored.LocalVersion, stored.CleintVersion });
            Assert.Equal("1.0.0.0", StartupMangerment.GetConnDate().v_db_version);
            // Removes the local version files again, so that other tests start without them.
            MySqlDataBaseHelper.DeleteBossState();
        }
    }
}
