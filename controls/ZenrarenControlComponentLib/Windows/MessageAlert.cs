using System.Windows;
using System.Windows.Controls;

namespace ZenrarenControlComponentLib.Windows.Public
{
    public enum MessageAlertType
    {
        AlertInfo,
        Confirm
    }

    /// <summary>
    /// 消息提示框：提示类只有确定按钮，确认类有是/否按钮
    /// </summary>
    public class MessageAlert : Window
    {
        public enum MessageDetail
        {
            Warnning
        }

        public enum MessageAlertType
        {
            CSAlertInfo
        }

        /// <summary>
        /// 用户点击了“是”
        /// </summary>
        public bool YesBtnSelected { get; private set; }

        /// <param name="type">0 提示；1、2 确认</param>
        public MessageAlert(int type, string title, string message)
        {
            Title = title;
            Width = 380;
            SizeToContent = SizeToContent.Height;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ResizeMode = ResizeMode.NoResize;

            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            if (type == 1 || type == 2)
            {
                buttons.Children.Add(CreateButton("是", true));
                buttons.Children.Add(CreateButton("否", false));
            }
            else
            {
                buttons.Children.Add(CreateButton("确定", false));
            }

            StackPanel panel = new StackPanel { Margin = new Thickness(15) };
            panel.Children.Add(new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 15) });
            panel.Children.Add(buttons);
            Content = panel;
        }

        public MessageAlert(MessageDetail detail, string title, string message)
            : this(0, title, message)
        {
        }

        public MessageAlert(MessageAlertType type, string title, string message)
            : this(0, title, message)
        {
        }

        public MessageAlert(global::ZenrarenControlComponentLib.Windows.Public.MessageAlertType type, string title, string message)
            : this(type == global::ZenrarenControlComponentLib.Windows.Public.MessageAlertType.Confirm ? 1 : 0, title, message)
        {
        }

        private Button CreateButton(string text, bool yes)
        {
            Button button = new Button { Content = text, Width = 80, Margin = new Thickness(5, 0, 0, 0) };
            button.Click += (sender, e) =>
            {
                YesBtnSelected = yes;
                Close();
            };
            return button;
        }
    }
}
