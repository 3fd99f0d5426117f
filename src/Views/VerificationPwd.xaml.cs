/*
 * Modal password check that sets hasVerificationPwd and closes when the typed text equals an
 * expected code worked out from today's date. In admin mode the code is six digits derived from
 * the date; in the other mode it is the date itself as yyyyMMdd. When ShowDelete is set before the
 * window is shown, a second button checks the same code and then blanks the password of one row in
 * tCC_Lock. Callers read hasVerificationPwd after the window closes.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using ZenrarenControlComponentLib.Template;
using System.Windows.Interop;
using ZenrarenDatabaseEntityFunction.Common;

namespace DraneTix.Views
{
    /// <summary>
    /// VerificationPwd.xaml 的交互逻辑
    /// </summary>
    public partial class VerificationPwd : WindowBase
    {
        /// <summary>
        /// 是否显示清除密码
        /// </summary>
        public bool ShowDelete = false;
        /// <summary>
        /// Becomes true only after a matching code is entered; cancelling resets it to false.
        /// </summary>
        public bool hasVerificationPwd = false;
        public PwdType cPwdType = PwdType.AdvPwd;
        /// <summary>
        /// Prefix for every error message; the typed constructor replaces it in admin mode.
        /// </summary>
        private string m_str_pwd_title_name = "授权密";
        #region 构造与加载函数

        public VerificationPwd()
        {
            this.InitializeComponent();
        }
        /// <summary>
        /// The stored type decides the label in Window_Loaded and how both buttons derive the
        /// expected code.
        /// </summary>
        public VerificationPwd(PwdType pType)
            : this()
        {
            this.cPwdType = pType;
            if(this.cPwdType==PwdType.AdvPwd)
            {
                lbTitleInfo.Content = "请输入管理员密码";
                this.m_str_pwd_title_name = "请输入管理员密码";
            }
        }
        #endregion
        private void btnConfirm_Click(object sender, RoutedEventArgs e)
        {
            // The expected code is based on DateTime.Now, so it changes at local midnight.
            string pwd = DateTime.Now.ToString("yyyyMMdd");
            string s_check_pwd = pwd;
            if(this.cPwdType==PwdType.AdvPwd)
            {
                long i_pwd = 0;
                long.TryParse(pwd, out i_pwd);
                // A yyyyMMdd string always parses to a non-zero number, so this branch cannot be
                // taken with the current date format.
                if(i_pwd==0)
                {
                    MessageBox.Show(this.m_str_pwd_title_name + "输入错误！");
                    return;
                }
                // The date number is multiplied by the constant, the decimal point is removed from
                // its text, and the last six characters become the code.
                string str_pwd = Convert.ToString((double)(i_pwd * 0.3145929));
                str_pwd = str_pwd.Replace(".", "");
                s_check_pwd = str_pwd.Substring(str_pwd.Length - 6, 6);
            }
            // Exact comparison with no trimming, so surrounding spaces make a correct code fail.
            if(this.tdxtPwd.Text== s_check_pwd)
            {
                hasVerificationPwd = true;
                this.Close();
            }
            else
            {
                MessageBox.Show(this.m_str_pwd_title_name + "输入错误！");               
            }
        }

        private void btnCancle_Click(object sender, RoutedEventArgs e)
        {
            hasVerificationPwd = false;
            this.Close();
        }

        private void btnMustUpdate_Click(object sender, RoutedEventArgs e)
        {
            
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.cPwdType == PwdType.AdvPwd)
            {
                this.lbRemark.Content = "（管理员密码）";
            }
            // ShowDelete must be set before the window loads, since it is read only here.
            if (this.ShowDelete)
            {
                this.btnDel.Visibility = Visibility.Visible;
            }
        }

        private void btnDel_Click(object sender, RoutedEventArgs e)
        {
            // Repeats the expected-code steps of btnConfirm_Click, so any change to one must be
            // made to the other.
            string pwd = DateTime.Now.ToString("yyyyMMdd");
            string s_check_pwd = pwd;
            if (this.cPwdType == PwdType.AdvPwd)
            {
                long i_pwd = 0;
                long.TryParse(pwd, out i_pwd);
                if (i_pwd == 0)
                {
                    MessageBox.Show(this.m_str_pwd_title_name + "输入错误！");
                    return;
                }
                string str_pwd = Convert.ToString((double)(i_pwd * 0.3145929));
                str_pwd = str_pwd.Replace(".", "");
                s_check_pwd = str_pwd.Substring(str_pwd.Length - 6, 6);
            }
            if (this.tdxtPwd.Text == s_check_pwd)
            {
                hasVerificationPwd = true;
                StringBuilder strSql = new StringBuilder();
                strSql.Append("update tCC_Lock set password='', login_type='2' ");
                strSql.Append(" where lock_name='频繁解锁日志管理'");
                MySqlHelper sqlHelper = new MySqlHelper();
                // On failure the window stays open so the user can try again.
                if (sqlHelper.ExecUseDataBase(strSql.ToString()))
                {
                    MessageBox.Show("已清除频繁解锁密码！");
                    this.Close();
                }
                else
                {
                    MessageBox.Show("清除频繁解锁密码失败！");
                }
            }
            else
            {
                MessageBox.Show(this.m_str_pwd_title_name + "输入错误！");
            }
        }
    }
}
