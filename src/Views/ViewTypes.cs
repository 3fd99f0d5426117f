/*
 * Names the server start, stop and restart actions and the basic and administrator password kinds,
 * and sends console text to a RichTextBox. Both character overloads turn their input into a string
 * and call Write(string), which posts the append and the scroll to the box's dispatcher.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Controls;

namespace DraneTix.Views
{
    /// <summary>
    /// 服务操作
    /// </summary>
    public enum EOperateServer
    {
        StartServer,
        StopServer,
        RestartServer
    }

    /// <summary>
    /// 密码类型：基础密码、管理员密码
    /// </summary>
    public enum PwdType
    {
        BasePwd,
        AdvPwd
    }

    /// <summary>
    /// 把控制台输出追加到日志窗口的文本框
    /// </summary>
    public class StringRedir : TextWriter
    {
        private readonly RichTextBox _TextBox;

        public StringRedir(ref RichTextBox textBox)
        {
            _TextBox = textBox;
        }

        public override Encoding Encoding
        {
            get { return Encoding.UTF8; }
        }

        public override void Write(char value)
        {
            Write(value.ToString());
        }

        public override void Write(char[] buffer, int index, int count)
        {
            Write(new string(buffer, index, count));
        }

        public override void Write(string value)
        {
            // BeginInvoke queues the work and returns at once, so a writer on any thread is not
            // blocked, and the pieces appear later in the order they were queued.
            _TextBox.Dispatcher.BeginInvoke(new Action(() =>
            {
                _TextBox.AppendText(value);
                _TextBox.ScrollToEnd();
            }));
        }
    }
}
