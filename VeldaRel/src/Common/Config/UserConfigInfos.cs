/*
 * Holds account and settings state for the application: values kept in User.ini, the most recent
 * saved records from local account databases, and session data copied from a server AccountModel
 * after login. One shared instance is created lazily, and its constructor reads the file and then
 * the databases. SetAccountInfo or SetThirdAccountInfo marks Logined, and SetAccountModel copies
 * the server reply, saves Id and reloads the stored category for it. SaveLoginInfo and Logout
 * write credentials and the category to the databases. Each Save method writes only its own keys.
 */
using System;
using System.Windows;
using VeldaRel.Bridger.Activity;
using VeldaRel.Business.Account;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;
using VeldaRel.Common.Other;
using VeldaRel.Common.Win32;
using VeldaRel.Common.Const;
using VeldaRel.ViewModel.Account;
using VeldaRel.Log;
using System.Globalization;

namespace VeldaRel.Common.Config
{
    /// <summary>
    /// 配置文件类
    /// </summary>
    public class UserConfigInfos
    {
        #region 属性及变量

        /// <summary>
        /// 配置信息
        /// </summary>
        private static UserConfigInfos _infos;

        /// <summary>
        /// 返回配置信息的实例
        /// </summary>
        /// <returns></returns>
        public static UserConfigInfos Instance()
        {
            // Lazily created on first call; every later caller shares this instance and the values
            // it read at that time.
            return _infos ?? (_infos = new UserConfigInfos());
        }

        //ini文件
        private readonly IniFile _iniFile = new IniFile(SitePathConst.AppDataPath + "User.ini");

        /// <summary>
        /// 账户ID
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// In-memory flag set by SetAccountInfo and SetThirdAccountInfo and cleared by Disconnect,
        /// ResetLoginInfo and Logout. SaveTeacherLastCategory does nothing while it is false. It is
        /// separate from Logged, which is persisted.
        /// </summary>
        public bool Logined { get; set; }

        /// <summary>
        /// 昵称
        /// </summary>
        public string NickName { get; set; }

        /// <summary>
        /// 用户类型
        /// </summary>
        public UserType UserType { get; set; }

        /// <summary>
        /// 用户帐号
        /// </summary>
        public string Account { get; set; }
        /// <summary>
        /// 账户账号（认证账号）
        /// </summary>
        public string AuthenAccount { get; set; }
        /// <summary>
        /// 密码
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// 学习阶段
        /// </summary>
        public int StageId { get; set; }

        /// <summary>
        /// 学习年级
        /// </summary>
        public int GradeId { get; set; }

        /// <summary>
        /// 教学科目
        /// </summary>
        public int SubjectId { get; set; }


        /// <summary>
        /// 是否第三方登录
        /// </summary>
        public bool IsAgencyLogin { get; set; }

        /// <summary>
        /// 是否同意服务协议
        /// </summary>
        public bool IsAgreeProtocol { get; set; }
        
        /// <summary>
        /// 是否同意通知协议
        /// </summary>
        public bool IsNotifyProtocol { get; set; }

        /// <summary>
        /// Writes only this key; SaveConfigInfo writes the same key as part of its set.
        /// </summary>
        public void SaveIsAgencyLogin()
        {
            try
            {
                _iniFile.IniWriteValue("manual", "IsAgencyLogin", Convert.ToString(IsAgencyLogin));
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }
        }

        public void SaveIsAgreeProtocol()
        {
            try
            {
                _iniFile.IniWriteValue("manual", "IsAgreeProtocol", Convert.ToString(IsAgreeProtocol));
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }
        }

        public void SaveIsNotifyProtocol()
        {
            try
            {
                _iniFile.IniWriteValue("manual", "IsNotifyProtocol", Convert.ToString(IsNotifyProtocol));
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }
        }

        public string AgencyCode { get; set; }
        public string AgencyName { get; set; }

        public string AgencyAccount { get; set; }

        public string AgencyPassword { get; set; }


        /// <summary>
        /// Starts as SiteConst.PublicServiceUrl and is replaced in ReadConfigInfo by the [Net]
        /// value, with the same default; SetServerUrl changes both memory and file.
        /// </summary>
        public string ServerUrl = SiteConst.PublicServiceUrl;

        /// <summary>
        /// 返回依教服务器地址
        /// </summary>
        public string UploadAddress { get; set; }

        /// <summary>
        /// Persisted under [manual] by SaveConfigInfo and read back at startup.
        /// </summary>
        public bool Logged { get; set; }

        #endregion
        /// <summary>
        /// Stored with the invariant culture, so "0.5" parses the same whatever the system locale.
        /// </summary>
        public double Volume { get; set; }


        #region 构造方法

        /// <summary>
        /// 构造方法
        /// </summary>
        public UserConfigInfos()
        {
            ReadConfigInfo();
        }

        #endregion


        #region 方法

        /// <summary>
        /// 读取软件配置信息
        /// </summary>
        private void ReadConfigInfo()
        {
            try
            {
                // Set before any read that might throw, so it is true after every construction.
                FirstAutoLogin = true;
                // All reads share one try. If one throws, later ones keep their defaults: a bad
                // Volume leaves Logged false and ServerUrl at its initializer. IsNotifyProtocol
                // and AskActive then stay false even though their file defaults are true, and
                // account info is never read.
                Volume = Convert.ToDouble(_iniFile.IniReadValue("Software", "Volume", "1.0"), CultureInfo.InvariantCulture);
                Logged = Convert.ToBoolean(_iniFile.IniReadValue("manual", "Logged", "false"));
                ServerUrl = _iniFile.IniReadValue("Net", "ServerUrl", SiteConst.PublicServiceUrl);
                Id = Convert.ToInt32(_iniFile.IniReadValue("manual", "Id", "0"));
                IsAgencyLogin = Convert.ToBoolean(_iniFile.IniReadValue("manual", "IsAgencyLogin", "false"));
                IsAgreeProtocol = Convert.ToBoolean(_iniFile.IniReadValue("manual", "IsAgreeProtocol", "false"));
                IsNotifyProtocol = Convert.ToBoolean(_iniFile.IniReadValue("manual", "IsNotifyProtocol", "true"));
                AskActive = Convert.ToBoolean(_iniFile.IniReadValue("manual", "AskActive", "true"));
                // Database-held credentials and stage, grade and subject are loaded after the INI
                // values.
                ReadAccountInfo();
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }
        }

        private void ReadAccountInfo()
        {
            try
            {
                // Each record is copied only when present; a null result leaves the matching
                // properties unchanged.
                UserInfo info = UserAccountDatabase.Instance().GetLastOne();
                if (info != null)
                {
                    Account = info.Account;
                    Password = info.Password;
                    StageId = info.StageId;
                    GradeId = info.GradeId;
                    SubjectId = info.SubjectId;
                }

                AgencyCodeInfo agencyInfo = AgencyCodeDatabase.Instance().GetLastOne();
                if (agencyInfo != null)
                {
                    AgencyCode = agencyInfo.Code;
                    AgencyName = agencyInfo.Name;
                }

                AgencyAccountInfo agencyAccountInfo = AgencyAccountDatabase.Instance().GetLastOne();
                if (agencyAccountInfo != null)
                {
                    AgencyAccount = agencyAccountInfo.Account;
                    AgencyPassword = agencyAccountInfo.Password;
                }
            }

            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }
        }

        /// <summary>
        /// Records stage, grade and subject against the account Id, and only while Logined is true.
        /// </summary>
        public void SaveTeacherLastCategory()
        {
            if (!Logined) return;
            var info = new AccountWkCategoryInfo
            {
                AccountId = Id,
                StageId = StageId,
                GradeId = GradeId,
                SubjectId = SubjectId
            };
            AccountWkCategoryDatabase.Instance().Insert(info);
        }

        /// <summary>
        /// 保存登录信息
        /// </summary>
        public void SaveLoginInfo()
        {
            // A third-party login saves its code and account records, and a normal login saves the
            // personal account record.
            if (IsAgencyLogin)
            {
                SaveAgencyCodeInfo();
                SaveAgencyLoginInfo();
            }
            else
            {
                SaveNormalLoginInfo();
            }

            // Runs in both cases, but still does nothing unless Logined is true.
            SaveTeacherLastCategory();
        }

        /// <summary>
        /// 保存第三方机构代码
        /// </summary>
        public void SaveAgencyCodeInfo()
        {
            // A blank code is not stored, and neither is a blank account in the next method.
            if (string.IsNullOrWhiteSpace(AgencyCode)) return;
            var info = new AgencyCodeInfo
            {
                Code = AgencyCode,
                Name = AgencyName,
                LastTime = DateTime.Now
            };
            AgencyCodeDatabase.Instance().Insert(info);
        }

        /// <summary>
        /// 保存第三方登录信息
        /// </summary>
        public void SaveAgencyLoginInfo()
        {
            if (string.IsNullOrWhiteSpace(AgencyAccount)) return;
            var info = new AgencyAccountInfo
            {
                Account = AgencyAccount,
                Password = AgencyPassword,
                LastTime = DateTime.Now
            };
            AgencyAccountDatabase.Instance().Insert(info);
        }

        /// <summary>
        /// 保存个人登录信息
        /// </summary>
        public void SaveNormalLoginInfo()
        {
            // Only the account must be non-blank; an empty password, as after Logout clears it, is
            // stored as empty.
            if (string.IsNullOrWhiteSpace(Account)) return;

            var info = new UserInfo
            {
                Account = Account,
                Password = Password,
                LastTime = DateTime.Now
            };
            UserAccountDatabase.Instance().Insert(info);
        }

        /// <summary>
        /// 保存用户配置信息
        /// </summary>
        public void SaveConfigInfo()
        {
            try
            {
                // Writes only volume, Logged, IsAgencyLogin and AskActive; Id, ServerUrl and the
                // protocol flags have their own save methods.
                _iniFile.IniWriteValue(
                    "Software",
                    "Volume",
                    Convert.ToString(Volume, CultureInfo.InvariantCulture));
                _iniFile.IniWriteValue("manual", "Logged", Convert.ToString(Logged));
                _iniFile.IniWriteValue("manual", "IsAgencyLogin", Convert.ToString(IsAgencyLogin));
                _iniFile.IniWriteValue("manual", "AskActive", Convert.ToString(AskActive));
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }
        }

        public void SaveAccountId()
        {
            try
            {
                _iniFile.IniWriteValue("manual", "Id", Convert.ToString(Id));
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }
        }

        public void GetCategory()
        {
            // Looks up the category saved for the current Id; without a record, stage, grade and
            // subject keep their values.
            AccountWkCategoryInfo info = AccountWkCategoryDatabase.Instance().Select(Id);
            if (info != null)
            {
                StageId = info.StageId;
                GradeId = info.GradeId;
                SubjectId = info.SubjectId;
            }
        }
        #endregion

        /// <summary>
        /// 账户令牌
        /// </summary>
        public string Token { get; set; }

        /// <summary>
        /// 账户是否激活
        /// </summary>
        public bool AccountActived { get; set; }

        /// <summary>
        /// 是否提示激活账号
        /// </summary>
        public bool AskActive { get; set; }

        public AuthenState Authen { get; set; }

        public AccountSourceType AccountSource { get; set; }

        public int TrialDays { get; set; }
        /// <summary>
        /// 是否第一次自动登录
        /// </summary>
        public bool FirstAutoLogin { get; set; }

        public string AuthenPhone { get; set; }

        public string AuthenEmail { get; set; }
        /// <summary>
        /// 是否认证提醒选择框
        /// </summary>
        public bool IsRemindAuthen { get; set; }
        /// <summary>
        /// 非企业版logo名称
        /// </summary>
        public string LogoName { get; set; }
        /// <summary>
        /// 视频公开课新消息提示
        /// </summary>
        public bool HasNewNotice { get; set; }
        /// <summary>
        /// 密码是否由代理商设置
        /// </summary>
        public bool IsSetPasswordByAgency { get; set; }

        public string NEAccId { get; set; }

        public string NEToken { get; set; }

        #region 网易云信
        public bool HadNeAccount()
        {
            // Checks the shared instance rather than this one, and returns true only when both
            // NEAccId and NEToken are non-blank.
            if (string.IsNullOrWhiteSpace(Instance().NEAccId)
                || string.IsNullOrWhiteSpace(Instance().NEToken))
            {
                return false;
            }
            else return true;
        }
        #endregion

        #region 设置属性

        /// <summary>
        /// 设置平台地址
        /// </summary>
        /// <param name="url"></param>
        public void SetServerUrl(string url)
        {
            ServerUrl = url;
            // Memory and file are updated together, so the URL also applies on the next start.
            _iniFile.IniWriteValue("Net", "ServerUrl", url);
        }

        public void SetAccountModel(AccountModel model)
        {
            Token = model.Token;
            AuthenAccount = model.Account;
            NickName = model.NickName;
            UserType = model.UserType;
            Id = model.Id;
            AccountActived = model.ActiveStatus;
            // Plain integer casts: a value with no matching enum member is stored as an unnamed
            // enum value rather than rejected.
            Authen = (AuthenState)model.IsAuthen;
            AccountSource = (AccountSourceType)model.AccountSource;
            TrialDays = model.Days;
            AuthenPhone = model.Phone;
            AuthenEmail = model.Email;
            // A ConfigJson value of 0 turns the authentication reminder on; any other value turns
            // it off.
            IsRemindAuthen = model.ConfigJson == 0;
            LogoName = model.LogoName;
            HasNewNotice = model.IsNewNotice;
            NEAccId = model.NEAccId;
            NEToken = model.NEToken;
            IsSetPasswordByAgency = model.IsChangePassWord;

            // Id must already be set at this point: SaveAccountId persists it, and GetCategory
            // loads the stored stage, grade and subject for that Id.
            SaveAccountId();
            GetCategory();
        }

        public void SetAccountInfo(string account, string password)
        {
            Account = account;
            Password = password;
            Logined = true;
        }

        public void SetThirdAccountInfo(string account, string password, string code)
        {
            AgencyAccount = account;
            AgencyCode = code;
            AgencyPassword = password;
            Logined = true;
        }
        /// <summary>
        /// 断线
        /// </summary>
        public void Disconnect()
        {
            Logined = false;
            NickName = string.Empty;
            Token = string.Empty;
            UserType = UserType.None;
        }

        public void ResetLoginInfo()
        {
            NickName = string.Empty;
            UserType = UserType.None;
            Logined = false;
            Token = string.Empty;
        }

        /// <summary>
        /// 退出
        /// </summary>
        /// <param name="isBinding">是否绑定第三方账户返回登录</param>
        public void Logout(bool isBinding = false)
        {
            // Order matters here. Logined is cleared before SaveLoginInfo, so the category is not
            // saved, and Password is cleared first, so a normal account record is saved with an
            // empty password. AgencyPassword is kept only when isBinding is true.
            FunConst.CloseOtherWindow();
            PublicBusiness.Reset();
            UserType = UserType.None;
            AuthenPhone = string.Empty;
            AuthenEmail = string.Empty;
            Logined = false;
            NickName = string.Empty;
            Password = string.Empty;
            if (isBinding)
            {
                FirstAutoLogin = true;
            }
            else
            {
                AgencyPassword = string.Empty;
            }
            Token = string.Empty;
            IsRemindAuthen = false;
            HasNewNotice = false;
            LogoName = string.Empty;
            DradarelInClassStudent.FinalRelease();
            SaveLoginInfo();

            // Stage, grade, subject and the NE credentials are cleared only after the save above
            // has used the current values.
            StageId = 0;
            GradeId = 0;
            SubjectId = 0;
            IsSetPasswordByAgency = false;
            NEAccId = string.Empty;
            NEToken = string.Empty;
        }
        #endregion
    }
}
