using System.ComponentModel;
using System.Windows;

namespace ZenrarenControlComponentLib.Template
{
    /// <summary>
    /// 窗口基类：标题与属性变更通知
    /// </summary>
    public class WindowBase : Window, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 窗口标题（显示在标题栏）
        /// </summary>
        public string WindowTitle
        {
            get { return Title; }
            set
            {
                Title = value;
                OnPropertyChanged("WindowTitle");
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
