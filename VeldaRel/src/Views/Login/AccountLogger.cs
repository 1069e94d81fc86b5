using System.Collections.Generic;
using System.Windows;
using VeldaRel.Business.Cmd;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Http;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using VeldaRel.Common.Config;
using VeldaRel.Common.Other;
using VeldaRel.ViewModel.Account;
using VeldaRel.Views.Common.Account;

namespace VeldaRel.Views.Login
{
    public delegate void LoginProgressEventHandle(string msg);

    public delegate void NotifyAdvertEventHandle(SchoolImageListModel model);

    public delegate void NotifyFailedEventHandle(string msg);

    public delegate void NotifySucEventHandle(UserType type);

    /// <summary>
    /// 登录流程：检查版本 -> 登录（个人或机构） -> 推广图片 -> 根路径 -> 视频解析参数 -> 公共列表
    /// -> 资源库筛选列表 -> 课件属性筛选列表 -> 教师科目列表。每一步成功后才开始下一步。
    /// </summary>
    public class AccountLogger
    {
        /// <summary>
        /// Later steps read these fields, so they must stay unchanged until NotifySuc or
        /// NotifyFailed is raised.
        /// </summary>
        private string _agencyCode;
        private string _account;
        private string _password;

        public event LoginProgressEventHandle Progress;

        public event NotifyAdvertEventHandle NotifyAdvert;

        public event NotifyFailedEventHandle NotifyFailed;

        public event NotifySucEventHandle NotifySuc;

        /// <summary>
        /// 个人账号登录
        /// </summary>
        public void Login(string account, string password)
        {
            // A null agency code leads to personal login in CheckVersion_NotifyResult.
            Login(null, account, password);
        }

        /// <summary>
        /// 机构登录（机构代码为空时为个人账号登录）
        /// </summary>
        public void Login(string agencyCode, string account, string password)
        {
            _agencyCode = agencyCode;
            _account = account;
            _password = password;

            // This starts only the first step; each later step is started from the result handler
            // of the one before it.
            PostNewCheckVersionCommand();
        }

        #region 检查版本
        private void PostNewCheckVersionCommand()
        {
            OnProgress("正在检查版本更新");

            CommandOfCheckVersion cmd = new CommandOfCheckVersion
            {
                UriParam = true
            };
            // Every step uses a new command, so each handler is attached once per login.
            cmd.NotifyResult += CheckVersion_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        /// 拒绝更新时流程停止（强制更新则退出程序），用户需重新点击登录。
        /// </summary>
        private void CheckVersion_NotifyResult(Command cmd)
        {
            // Nothing is logged in yet, so OnNotifyFailed is called directly with no login state
            // to reset.
            if (cmd.LoadResult == LoadResult.Failed)
            {
                OnNotifyFailed(cmd.GetErrorMessage());
                return;
            }

            SoftVersionChecker checker = SoftVersionChecker.Instance();
            checker.SetSoftVersionInfo((SoftwareVersionModel)cmd.Model);

            if (checker.NeedUpdate)
            {
                bool isOk = VersionUpdateWindow.Show(Application.Current.MainWindow, checker.ForceUpdate, checker.Description, checker.FileUrl);
                // isOk false means the update was declined.
                if (!isOk)
                {
                    if (checker.ForceUpdate)
                    {
                        // After a forced update is declined, the program ends, and NotifyFailed is
                        // still raised with an empty message.
                        SoftwareUpdater.Instance().EndProgram();
                        Application.Current.MainWindow.Close();
                    }

                    OnNotifyFailed(string.Empty);
                    return;
                }
            }

            // An agency code that is empty or whitespace counts as none, and personal login is
            // used.
            if (string.IsNullOrWhiteSpace(_agencyCode))
            {
                PostNewLoginCommand();
            }
            else
            {
                PostNewAgencyLoginCommand();
            }
        }
        #endregion

        #region 登录
        private void PostNewLoginCommand()
        {
            OnProgress("正在进行登录");

            CommandOfGoLogin cmd = new CommandOfGoLogin
            {
                UriParam = new LoginParams
                {
                    Account = _account,
                    Password = _password
                }
            };
            cmd.NotifyResult += GoLogin_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        private void GoLogin_NotifyResult(Command cmd)
        {
            if (cmd.LoadResult == LoadResult.Failed)
            {
                OnNotifyFailed(cmd.GetErrorMessage());
                return;
            }

            // The account model is stored before OnLogined starts the remaining steps.
            AccountModel model = (AccountModel)cmd.Model;
            UserConfigInfos.Instance().SetAccountModel(model);
            // The account and password are stored only after the server accepts them.
            UserConfigInfos.Instance().SetAccountInfo(_account, _password);

            OnLogined(model);
        }

        private void PostNewAgencyLoginCommand()
        {
            OnProgress("正在进行登录");

            CommandOfLoginByThird cmd = new CommandOfLoginByThird
            {
                UriParam = new LoginByThirdParams
                {
                    Thirdcode = _agencyCode,
                    Account = _account,
                    Password = _password
                }
            };
            cmd.NotifyResult += LoginByThird_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        /// 机构代码、账号和密码在服务器接受后才记下。
        /// </summary>
        private void LoginByThird_NotifyResult(Command cmd)
        {
            if (cmd.LoadResult == LoadResult.Failed)
            {
                OnNotifyFailed(cmd.GetErrorMessage());
                return;
            }

            AccountModel model = (AccountModel)cmd.Model;
            UserConfigInfos.Instance().SetAccountModel(model);
            UserConfigInfos.Instance().SetThirdAccountInfo(_account, _password, _agencyCode);

            OnLogined(model);
        }

        /// <summary>
        /// 登录成功后：清除上一用户的课件库，用新令牌建立连接，提醒认证，再取推广图片。
        /// </summary>
        private void OnLogined(AccountModel model)
        {
            // The previous user's course manager is cleared before the new token connection is
            // made.
            App.ClearUserCourseManager();
            WebServer.Instance().CreateHttpClientToken();

            AuthenAccountEmailAndPhone();

            PostGetSchoolImageListCommand(model.Id, (int)model.UserType);
        }

        private void AuthenAccountEmailAndPhone()
        {
            UserConfigInfos infos = UserConfigInfos.Instance();
            // The reminder shows only when reminding is on and both phone and email are blank.
            if (infos.IsRemindAuthen
                && string.IsNullOrWhiteSpace(infos.AuthenPhone)
                && string.IsNullOrWhiteSpace(infos.AuthenEmail))
            {
                AuthenRemindWindow.Show(Application.Current.MainWindow);
            }
        }
        #endregion

        #region 推广图片
        private void PostGetSchoolImageListCommand(int accountId, int userType)
        {
            OnProgress("正在获取推广图片");

            CommandOfGetSchoolImageList cmd = new CommandOfGetSchoolImageList
            {
                UriParam = new SchoolImageListParams
                {
                    AccountId = accountId,
                    UserType = userType
                }
            };
            cmd.NotifyResult += GetSchoolImageList_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        private void GetSchoolImageList_NotifyResult(Command cmd)
        {
            if (cmd.LoadResult == LoadResult.Failed)
            {
                OnNotifyFailed(cmd.GetErrorMessage());
                return;
            }

            // Subscribers get the promotion images before the next step starts.
            OnNotifyAdvert((SchoolImageListModel)cmd.Model);

            PostNewGetRootUriListCommand();
        }
        #endregion

        #region 根路径
        private void PostNewGetRootUriListCommand()
        {
            OnProgress("正在获取根路径");

            CommandOfGetRootUrlList cmd = new CommandOfGetRootUrlList();
            cmd.NotifyResult += GetRootUrlList_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        private void GetRootUrlList_NotifyResult(Command cmd)
        {
            if (cmd.LoadResult == LoadResult.Failed)
            {
                // From this step on, failures go through Fail, which also resets the stored login.
                Fail(cmd.GetErrorMessage());
                return;
            }

            PublicBusiness.RootUrlListModel = (RootUrlListModel)cmd.Model;
            // 上传地址要在建立上传连接之前记下。
            UserConfigInfos.Instance().UploadAddress = PublicBusiness.RootUrlListModel.FileServicesUrl;
            // This uses the upload address set just above.
            WebServer.Instance().CreateUploadHttpClient();

            PostNewGetPlaySetListCommand();
        }
        #endregion

        #region 视频解析参数
        private void PostNewGetPlaySetListCommand()
        {
            OnProgress("正在获视频解析参数");

            CommandOfGetPlaySetList cmd = new CommandOfGetPlaySetList();
            cmd.NotifyResult += GetPlaySetList_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        /// 空列表也算失败；只用第一项。
        /// </summary>
        private void GetPlaySetList_NotifyResult(Command cmd)
        {
            // Failed is tested first, so the model is cast only when the command succeeded. An
            // empty list also counts as a failure.
            if (cmd.LoadResult == LoadResult.Failed || ((IList<PlaySetModel>)cmd.Model).Count <= 0)
            {
                Fail(cmd.GetErrorMessage());
                return;
            }

            // Only the first entry is kept; ImportVideoWindow reads it from
            // PublicBusiness.PlaySet.
            PublicBusiness.PlaySet = ((IList<PlaySetModel>)cmd.Model)[0];

            PostNewGetCommonInfoCommand();
        }
        #endregion

        #region 公共列表
        private void PostNewGetCommonInfoCommand()
        {
            OnProgress("正在获取公共信息列表");

            CommandOfGetCommonList cmd = new CommandOfGetCommonList();
            cmd.NotifyResult += GetCommonList_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        private void GetCommonList_NotifyResult(Command cmd)
        {
            if (cmd.LoadResult == LoadResult.Failed)
            {
                Fail(cmd.GetErrorMessage());
                return;
            }

            SchoolStageGradeSubjectListModel model = (SchoolStageGradeSubjectListModel)cmd.Model;
            PublicBusiness.SubjectList = model.SubjectList;
            PublicBusiness.GradeList = model.GradeList;
            PublicBusiness.SchoolList = model.SchoolList;
            PublicBusiness.SchoolStageList = model.SchoolStageList;

            PostNewGetSchoolStageGradeSubjectListCommand();
        }
        #endregion

        #region 资源库筛选列表
        private void PostNewGetSchoolStageGradeSubjectListCommand()
        {
            OnProgress("正在获取资源库筛选列表");

            CommandOfGetSchoolStageGradeSubjectList cmd = new CommandOfGetSchoolStageGradeSubjectList
            {
                UriParam = UserConfigInfos.Instance().Id
            };
            cmd.NotifyResult += SchoolStageGradeSubjectList_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        private void SchoolStageGradeSubjectList_NotifyResult(Command cmd)
        {
            if (cmd.LoadResult == LoadResult.Failed)
            {
                Fail(cmd.GetErrorMessage());
                return;
            }

            CommonStuAndTeaModel model = (CommonStuAndTeaModel)cmd.Model;
            PublicBusiness.SchoolStageGradeSubjectList = model.TeacherCommon;
            PublicBusiness.StuSchoolStageGradeSubjectList = model.StudentCommon;

            PostNewGetStageGradeSubjectListCommand();
        }
        #endregion

        #region 课件属性筛选列表
        private void PostNewGetStageGradeSubjectListCommand()
        {
            OnProgress("正在获取课件属性筛选列表");

            CommandOfGetStageGradeSubjectList cmd = new CommandOfGetStageGradeSubjectList
            {
                UriParam = UserConfigInfos.Instance().Id
            };
            cmd.NotifyResult += StageGradeSubjectList_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        private void StageGradeSubjectList_NotifyResult(Command cmd)
        {
            if (cmd.LoadResult == LoadResult.Failed)
            {
                Fail(cmd.GetErrorMessage());
                return;
            }

            PublicBusiness.StageGradeSubjectLinkageList = (IList<StageFilterModel>)cmd.Model;

            PostNewGetTeacherSubjectListCommand();
        }
        #endregion

        #region 教师科目列表
        private void PostNewGetTeacherSubjectListCommand()
        {
            OnProgress("正在获教师所教科目列表");

            CommandOfGetTeacherSubjectList cmd = new CommandOfGetTeacherSubjectList
            {
                UriParam = UserConfigInfos.Instance().Id
            };
            cmd.NotifyResult += GetTeacherSubjectList_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        /// 所有列表加载完后才保存登录信息，再通知登录成功。
        /// </summary>
        private void GetTeacherSubjectList_NotifyResult(Command cmd)
        {
            if (cmd.LoadResult == LoadResult.Failed)
            {
                Fail(cmd.GetErrorMessage());
                return;
            }

            PublicBusiness.TeacherSubjectList = (IList<SubjectInfoModel>)cmd.Model;
            // SaveLoginInfo runs before NotifySuc, so success handlers see the saved login. Any
            // earlier failure leaves it unsaved.
            UserConfigInfos.Instance().SaveLoginInfo();

            OnNotifySuc(UserConfigInfos.Instance().UserType);
        }
        #endregion

        /// <summary>
        /// 登录之后的步骤失败：撤销登录状态。
        /// </summary>
        private void Fail(string msg)
        {
            // The login is reset before NotifyFailed, so the failure handler sees the user logged
            // out.
            UserConfigInfos.Instance().ResetLoginInfo();

            OnNotifyFailed(msg);
        }

        protected virtual void OnProgress(string msg)
        {
            // When an event has no subscribers, the null-conditional call does nothing.
            Progress?.Invoke(msg);
        }

        protected virtual void OnNotifyAdvert(SchoolImageListModel model)
        {
            NotifyAdvert?.Invoke(model);
        }

        protected virtual void OnNotifyFailed(string msg)
        {
            NotifyFailed?.Invoke(msg);
        }

        protected virtual void OnNotifySuc(UserType type)
        {
            NotifySuc?.Invoke(type);
        }
    }
}
