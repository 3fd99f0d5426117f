using System.Windows;
using System.Windows.Controls;

namespace ZenrarenControlComponentLib.Controls.Buttons
{
    public class ZenrarenButtonEx : Button
    {
    }

    public class ZenrarenButtonSave : ZenrarenButtonEx
    {
        public ZenrarenButtonSave()
        {
            Content = "保存";
        }
    }

    /// <summary>
    /// 取消按钮：点击后关闭所在窗口（窗口自己已关闭时不再关闭）
    /// </summary>
    public class ZenrarenButtonCancel : ZenrarenButtonEx
    {
        public ZenrarenButtonCancel()
        {
            Content = "取消";
        }

        protected override void OnClick()
        {
            base.OnClick();
            Window window = Window.GetWindow(this);
            if (window != null && window.IsVisible)
            {
                window.Close();
            }
        }
    }
}

namespace ZenrarenControlComponentLib.Controls.TextBoxs
{
    public class ZenrarenTextBoxEx : TextBox
    {
        public string InputValue
        {
            get { return Text; }
            set { Text = value; }
        }
    }

    /// <summary>
    /// 数字输入框：不是数字时值为0
    /// </summary>
    public class ZenrarenDecmalTextBoxEx : TextBox
    {
        public decimal InputValue
        {
            get
            {
                decimal value;
                return decimal.TryParse(Text, out value) ? value : 0m;
            }
            set { Text = value.ToString(); }
        }
    }
}

namespace ZenrarenControlComponentLib.Controls.ComboBoxs
{
    public class ZenrarenComboBox : ComboBox
    {
    }
}

namespace ZenrarenControlComponentLib.Controls.DataGrids
{
    public class ZenrarenDataGrid : DataGrid
    {
    }
}

namespace ZenrarenControlComponentLib.Controls.RadioButtons
{
    public class ZenrarenRadioButton : RadioButton
    {
    }
}
