using System;
using System.Windows;
using System.Windows.Controls;

namespace ZenrarenCustomControls.UI
{
    /// <summary>
    /// 时间选择框：以 HH:mm 输入一天中的时间
    /// </summary>
    public class PUDateTimeSelector : TextBox
    {
        public DateTime SelectedDateTime
        {
            get
            {
                DateTime value;
                return DateTime.TryParse(Text, out value) ? value : DateTime.Today;
            }
            set { Text = value.ToString("HH:mm"); }
        }
    }
}

namespace ZenrarenCustomControls.UI.Windows
{
    /// <summary>
    /// 加载中窗口，由用户关闭
    /// </summary>
    public class LoadingWindow : Window
    {
        public LoadingWindow()
        {
            Title = "请稍候";
            Width = 300;
            Height = 120;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Content = new TextBlock
            {
                Text = "正在处理，请稍候…",
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
        }
    }
}
