/*
 * A log window whose close request is turned into hiding, so the same instance and its text
 * survive to be shown again, while a button empties the log document.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using ZenrarenControlComponentLib.Template;

namespace DraneTix.Views
{
    /// <summary>
    /// WindowLog.xaml 的交互逻辑
    /// </summary>
    public partial class WindowLog : WindowBase
    {

        public WindowLog()
        {
            this.InitializeComponent();
        }

        #region "Auto gen by tools"
        private void onWindowLogCloseLog(object sender, CancelEventArgs e)
        {
            this.Visibility = Visibility.Collapsed;
            // Cancelling the close keeps the window object alive; callers make it visible again
            // instead of creating a new one.
            e.Cancel = true;
        }

        private void onBtnClearLogClick(object sender, RoutedEventArgs e)
        {
            try
            {
                FlowDocument l_oTempDoc = this.txbLog.Document;
                if (l_oTempDoc != null)
                {
                    // Any exception while clearing is swallowed, leaving the log as it was.
                    l_oTempDoc.Blocks.Clear();
                }
            }
            catch
            {
                  
            }
        }
        #endregion

    }

}
