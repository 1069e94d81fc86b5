using System.Collections.Generic;
using VeldaRel.Business.Cmd;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using VeldaRel.Common.Config;
using VeldaRel.Component.IncrementalViewer;
using VeldaRel.Utils.Agent;

namespace VeldaRel.ViewModel.Class
{
    /// <summary>
    /// 教师的班级列表：自行加载分页，结果通过 MessengerAgent 通知界面
    /// </summary>
    public class ClassListInTeacherViewModel : ClassListViewModel
    {
        public const string LoadMessage = "Class List In Teacher Load";
        public const string ErrorMessage = "Class List In Teacher Error";

        private LoadState _state;

        /// <summary>
        /// 首次加载的状态（等待层绑定）
        /// </summary>
        public LoadState State
        {
            get { return _state; }
            set
            {
                _state = value;
                OnPropertyChanged(() => State);
            }
        }

        /// <summary>
        /// First load: shows the waiting layer and asks for page 1.
        /// </summary>
        public void Config()
        {
            State = LoadState.Loading;
            PostNewClassListCommand(HandleType.FirstLoad, 1);
        }

        public void Refresh()
        {
            PostNewClassListCommand(HandleType.Refresh, 1);
        }

        /// <summary>
        /// Retry after a failed first load. It is the same as Config, so State goes back to
        /// Loading.
        /// </summary>
        public void TryLoad()
        {
            Config();
        }

        public void IncreaseCmd(LoadAction loadAction)
        {
            switch (loadAction)
            {
                case LoadAction.Refresh:
                    Refresh();
                    break;
                case LoadAction.Increase:
                    // Asks for the page after PageIndex; other LoadAction values are ignored.
                    PostNewClassListCommand(HandleType.IncreaseLoad, PageIndex + 1);
                    break;
            }
        }

        /// <summary>
        /// Each call makes a new command with its own handler. The teacher id is read at send time.
        /// </summary>
        private void PostNewClassListCommand(HandleType type, int pageIndex)
        {
            var cmd = new CommandOfClassListOfMyClassInTeacher
            {
                HandleType = type,
                DeliveryParam = new TeacherClassParams
                {
                    TeacherId = UserConfigInfos.Instance().Id,
                    PageIndex = pageIndex,
                    PageSize = OnePageSize
                }
            };
            cmd.NotifyResult += ClassList_NotifyResult;

            BusinessCommandManager.Start(cmd);
        }

        private void ClassList_NotifyResult(Command cmd)
        {
            // Sent for every result, failure included, before any error message.
            MessengerAgent.Messenger.NotifyColleagues(LoadMessage, cmd.LoadResult);

            if (cmd.LoadResult == LoadResult.Failed)
            {
                // Only a failed first load switches to the retry layer. A failed refresh or page
                // load leaves the list as it was.
                if (cmd.HandleType == HandleType.FirstLoad)
                {
                    State = LoadState.Repeat;
                }
                MessengerAgent.Messenger.NotifyColleagues(ErrorMessage, cmd.GetErrorMessage());
                return;
            }

            // A model of any other type makes this cast throw.
            IList<ClassListModel> items = ((PagedList<ClassListModel>)cmd.Model).Items;
            // First load and refresh replace the list; paging appends.
            if (cmd.HandleType != HandleType.IncreaseLoad)
            {
                State = LoadState.Complete;
                Reset();
            }
            // An empty refresh is not reported: the list is already cleared and AddClassList still
            // runs.
            if (cmd.HandleType == HandleType.FirstLoad && (items == null || items.Count == 0))
            {
                MessengerAgent.Messenger.NotifyColleagues(ErrorMessage, "暂无班级列表");
                return;
            }
            AddClassList(items, UserConfigInfos.Instance().TrialDays);
        }
    }
}
