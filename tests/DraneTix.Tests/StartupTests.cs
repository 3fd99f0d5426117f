/*
 * Exercises the startup building blocks one at a time: AES text encryption, the settings store,
 * the single-instance guard, the two command classes and the hosted service. Each test calls the
 * real static or singleton members directly, so state held by ConfigManager.Instance,
 * SingleInstance and PublicVariables lasts across tests in the process. The assembly attribute
 * below turns off parallel test collections, so these shared statics and the fixed HTTP port are
 * never used by two tests at once.
 */
using System;
using System.ServiceModel;
using System.Threading;
using DraneTix.Common;
using ZenrarenMemProLocalServer;
using ZenrarenMemProLocalServerLib.ServiceContract;
using ZenrarenMemProLocalServerLib.StaticVariables;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DraneTix.Tests
{
    public class StartupTests
    {
        [Fact]
        public void AesHelper_RoundTrips_AndGivesEmptyForTextThatIsNotHex()
        {
            string encrypted = AesHelper.AesEncrypt("商家123");

            // The cipher text is expected as upper-case hex only, which is why the non-hex input
            // in the last assertion has nothing to decode and must yield an empty string instead
            // of throwing.
            Assert.Matches("^[0-9A-F]+$", encrypted);
            Assert.Equal("商家123", AesHelper.AesDecrypt(encrypted));
            Assert.Equal("", AesHelper.AesDecrypt("not hex"));
        }

        [Fact]
        public void ConfigManager_CreatesMissingKeyWithFirstServer_AndReadsBackASetValue()
        {
            // The N format gives 32 hex digits with no hyphens, so the key is new on every run and
            // the first read must take the create-missing path.
            string key = "TestKey" + Guid.NewGuid().ToString("N");

            // A missing key is expected to be created holding this default first-server string,
            // dollar-separated.
            Assert.Equal("1$127.0.0.1$3322$TCP", ConfigManager.Instance.GetSettingValueByKey(key));
            ConfigManager.Instance.SetSettingValue(key, "2$127.0.0.1$3323$TCP");
            Assert.Equal("2$127.0.0.1$3323$TCP", ConfigManager.Instance.GetSettingValueByKey(key));
        }

        [Fact]
        public void SingleInstance_SecondLaunchIsRefusedAndWakesTheFirst()
        {
            // The first check in the process claims the single-instance slot and is allowed to
            // continue.
            Assert.True(SingleInstance.IsLocalServiceContinue());
            ManualResetEvent woken = new ManualResetEvent(false);
            // The callback is registered before the second check so the signal that check sends
            // has a listener; it only sets the event.
            SingleInstance.SetLocalServiceCallback((state, timedOut) => woken.Set(), null);

            Assert.False(SingleInstance.IsLocalServiceContinue());
            // Waits up to 5000 ms; false would mean the second launch refused itself without
            // waking the first.
            Assert.True(woken.WaitOne(5000));
        }

        [Fact]
        public void RelayCommand_And_DelegateCommand_ExecuteAndAnswerCanExecute()
        {
            int runs = 0;
            // The predicate always answers false, yet Execute still runs the action and takes runs
            // to 1, so Execute does not consult CanExecute.
            RelayCommand relay = new RelayCommand(() => runs++, () => false);
            relay.Execute(null);
            Assert.Equal(1, runs);
            Assert.False(relay.CanExecute(null));
            Assert.True(new RelayCommand(() => { }).CanExecute(null));
            Assert.Throws<ArgumentNullException>(() => new RelayCommand(null));

            // With no delegates assigned, a DelegateCommand reports executable and Execute does
            // nothing, so runs stays at 1.
            DelegateCommand command = new DelegateCommand();
            Assert.True(command.CanExecute(null));
            command.Execute("x");
            command.ExecuteAction = p => runs++;
            command.CanExecuteFunc = p => p != null;
            // ExecuteAction is now set, so this call takes runs from 1 to 2.
            command.Execute("x");
            Assert.Equal(2, runs);
            Assert.False(command.CanExecute(null));
        }

        [Fact]
        public void Service_StartedAsMainWindowDoes_AnswersItsOperation()
        {
            // MainWindow.OpearteServer(StartServer): host, binding "basicHttpBinding" from config, endpoint, Open
            Uri address = new Uri("http://localhost:5262/MemProLocalServices/Services/MemProExpandService");
            ServiceHost host = new ServiceHost(typeof(MemProExpandService));
            // The binding is read from the named configuration "basicHttpBinding", so the test's
            // config file must define it or this constructor throws.
            BasicHttpBinding binding = new BasicHttpBinding("basicHttpBinding");
            host.AddServiceEndpoint(typeof(IMemProExpandService), binding, address);
            host.Open();
            try
            {
                // The operation is expected to return this shared static text, so setting it here
                // is what the channel call reads back.
                PublicVariables.ServerInitStausStr = "正在初始化数据库......";
                ChannelFactory<IMemProExpandService> factory = new ChannelFactory<IMemProExpandService>(binding, new EndpointAddress(address));
                Assert.Equal("正在初始化数据库......", factory.CreateChannel().GetServerInitStatus());
                factory.Close();
            }
            finally
            {
                // Reset in finally so the shared status and the port are released even when the
                // assertion fails.
                PublicVariables.ServerInitStausStr = "";
                host.Close();
            }
        }
    }
}
