using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace VeldaRel.ViewModel.Account
{
    /// <summary>
    /// 邮箱找回密码的图形验证码：Codes 为可点选的全部字符，RightCodes 为正确的组合。
    /// </summary>
    public class VerifyInfosViewModel
    {
        private string _rightCode = string.Empty;

        public ObservableCollection<string> Codes { get; } = new ObservableCollection<string>();

        public List<string> RightCodes { get; } = new List<string>();

        public string AuthCodeToken { get; set; }

        /// <summary>
        /// 已成功申请找回密码
        /// </summary>
        public bool RetrieveSuccess { get; set; }

        /// <summary>
        /// RightCodes 填好后调用，得到需输入的验证码。
        /// </summary>
        public void Convert()
        {
            // Joins RightCodes in order with no separator: "a", "B", "3" gives "aB3". Before this
            // call _rightCode is empty.
            _rightCode = string.Concat(RightCodes);
        }

        public bool Verify(string code)
        {
            // A null or empty code never matches. Case is ignored, so "ab3" matches "aB3".
            return !string.IsNullOrEmpty(code) && string.Equals(code, _rightCode, StringComparison.OrdinalIgnoreCase);
        }

        public void Reset()
        {
            Codes.Clear();
            RightCodes.Clear();
            _rightCode = string.Empty;
            AuthCodeToken = null;
            RetrieveSuccess = false;
        }
    }
}
