using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ZenrarenControlComponentLib.Controls.Loadings
{
    /// <summary>
    /// 加载遮罩：盖住所在区域，中间显示提示文字
    /// </summary>
    public class LoadingMask : Grid
    {
        public TextBlock TextBlockShowText { get; private set; }

        public LoadingMask()
        {
            Background = new SolidColorBrush(Color.FromArgb(0x80, 0, 0, 0));
            TextBlockShowText = new TextBlock
            {
                Text = "加载中…",
                Foreground = Brushes.White,
                FontSize = 16,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            Children.Add(TextBlockShowText);
        }
    }
}
