/*
 * Shows a searchable, paged list of classes with their persons, and turns a click on a person into
 * a chat selection after account and permission checks. Config starts the first load once per
 * control. Search, refresh and incremental paging all send a load command whose result handler
 * fills _listViewModel according to its HandleType. A click stores the person and starts a
 * DelayTimer. On tick, a person without an AccId first gets one through a create-account command,
 * then SelectPresonMsg is raised and a background permission check runs. A failed check or a
 * missing permission raises RemovePersonMsg and reloads the list, and a lost person permission can
 * also delete that person's P2P session through the bridger.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using VeldaRel.Business;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using VeldaRel.Business.ViewModel;
using VeldaRel.Common;
using VeldaRel.Control;
using VeldaRel.Log;

namespace VeldaRel.Pages.MsgCenter
{
    /// <summary>
    /// 私信控件
    /// </summary>
    public partial class PersonMsgControl
    {
        private readonly NEPersonClassListViewModel _listViewModel = new NEPersonClassListViewModel();
        /// <summary>
        /// Click handling is deferred to this timer's tick instead of running inside the click.
        /// </summary>
        private readonly DelayTimer _delayTimer = new DelayTimer(200);
        public PersonMsgControl()
        {
            InitializeComponent();
            PersonClassListIncrementalViewer.DataContext = _listViewModel;
            _delayTimer.TimerTick += _delayTimer_TimerTick;
        }

        /// <summary>
        /// A blank AccId sends the work to the create-account path, and
        /// NECreateAccount_NotifyResult later selects the person and checks permission. Otherwise
        /// both happen here right away.
        /// </summary>
        private bool _delayTimer_TimerTick()
        {
            if (String.IsNullOrWhiteSpace(_itemViewModel.AccId))
            {
                PostNewNECreateAccount(_itemViewModel.AccountId);
                return true;
            }

            OnSelectPresonMsg(_itemViewModel);
            PostNewNEPersonIsHavePermiss(_itemViewModel.AccountId,_itemViewModel.ClassId,_itemViewModel.AccId);
            return true;
        }

        private bool _config;
        private MessageCenterControl _control;
        /// <summary>
        /// _itemViewModel is cleared on every call, so a person clicked before can be selected
        /// again. Only the first call stores the control and triggers the initial load.
        /// </summary>
        public void Config(MessageCenterControl control)
        {
            _itemViewModel = null;
            if (_config)
            {
                return;
            }
            _control = control;
            _config = true;
            Search(String.Empty);
        }


        private void KeyBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                ToSearch();
            }
        }

        private void ToSearch()
        {
            // Trimmed text is used, so a keyword of only spaces becomes empty and loads the
            // unfiltered list.
            string keyword = KeywordTextBox.Text.Trim();
            Search(keyword);
        }

        private string _keyword;
        /// <summary>
        /// 开始搜索
        /// </summary>
        /// <param name="keyword"></param>
        private void Search(string keyword)
        {
            _keyword = keyword;
            FirstLoadClassPersonList();
        }


        public delegate void SelectPresonMsgEventHandle(NEPresonListItemViewModel item);
        /// <summary>
        /// 选择聊天对象
        /// </summary>
        public event SelectPresonMsgEventHandle SelectPresonMsg;
        protected virtual void OnSelectPresonMsg(NEPresonListItemViewModel item)
        {
            SelectPresonMsgEventHandle handle = SelectPresonMsg;
            if (handle != null) handle(item);
        }

        /// <summary>
        /// Returns whether the subscriber removed the entry; false when nobody subscribes. With
        /// several subscribers only the last one's return value counts.
        /// </summary>
        public delegate bool RemovePersonMsgEventHandle(int classId, int personId, String error);

        /// <summary>
        /// 权限判断对方不可见，则删除该条
        /// </summary>
        public event RemovePersonMsgEventHandle RemovePersonMsg;
        protected virtual bool OnRemovePersonMsg(int classId, int personId,String error)
        {
            if (RemovePersonMsg == null)
            {
                return false;
            }
            bool b = RemovePersonMsg(classId, personId, error);
            return b;
        }


        private void IncrementalViewer_OnLoadActionHandle(VeldaRel.IncrementalViewer.LoadAction loadaction)
        {
            switch (loadaction)
            {
                case VeldaRel.IncrementalViewer.LoadAction.Refresh:
                    RefreshLoadClassPersonList();
                    break;
                case VeldaRel.IncrementalViewer.LoadAction.Increase:
                    IncreaseLoadClassPersonList();
                    break;
            }
        }

        #region Load


        /// <summary>
        ///  第 一 次 加载班级学生列表
        /// </summary>
        private void FirstLoadClassPersonList()
        {
            ShowListLoadWaiting(true, null);
            // The waiting layer is shown first, and the load always starts again from page 1.
            PostNewLoadNEPersonClassListCommand(HandleType.FirstLoad, 1, _listViewModel.OnePageSize, _keyword);
        }

        /// <summary>
        /// 刷新班级学生列表
        /// </summary>
        private void RefreshLoadClassPersonList()
        {
            PostNewLoadNEPersonClassListCommand(HandleType.Refresh, 1, _listViewModel.OnePageSize, _keyword);
        }

        /// <summary>
        /// 增量加载班级学生列表
        /// </summary>
        private void IncreaseLoadClassPersonList()
        {
            // Requests the page after the current one; for example, PageIndex 2 gives page 3 with
            // the same page size and keyword.
            PostNewLoadNEPersonClassListCommand(HandleType.IncreaseLoad, _listViewModel.PageIndex + 1, _listViewModel.OnePageSize, _keyword);
        }

        private void OnTryLoadClassList()
        {
            FirstLoadClassPersonList();
        }

        #endregion


        #region Call Business


        private void PostNewLoadNEPersonClassListCommand(HandleType type, int pageIndex, int pageSize, string keyword = "")
        {
            // Each load sends a new command with the user's own account id, ClassId 0 and the
            // current keyword; the handler reads the keyword back from DeliveryParam.
            var command = new CommandOfLoadNEPersonList
            {
                HandleType = type,
                DeliveryParam = new NEPersonParams
                {
                    AccountId = App.UserConfigInfos().Id,
                    PageIndex = pageIndex,
                    PageSize = pageSize,
                    ClassId = 0,
                    KeyWord = keyword
                }
            };
            command.NotifyResult += LoadNEClassList_NotifyResult;
            BusinessCommandManager.Start(command);

        }

        private void LoadNEClassList_NotifyResult(Command cmd)
        {
            // The incremental viewer learns the outcome before any branching, whatever the
            // HandleType.
            PersonClassListIncrementalViewer.Notify(cmd.LoadResult);
            if (cmd.LoadResult == LoadResult.Failed)
            {
                // Only a failed first load shows the failed layout; failed refreshes and page
                // loads keep the current list and only toast the error.
                if (cmd.HandleType == HandleType.FirstLoad)
                {
                    ShowLoadStateLayout(LoadState.Failed);
                }
                ToastMessage((cmd.GetErrorMessage()));
                return;
            }
            // Items may be empty or null; only the first-load and refresh branches check for that.
            var items = ((Util.Paged.PagedList<NEPersonClassListModel>)cmd.Model).Items;
            switch (cmd.HandleType)
            {
                case HandleType.FirstLoad:
                  
                    ShowLoadStateLayout(LoadState.Success);
                    // The list is cleared before the empty check, so a first load with no results
                    // leaves it empty.
                    _listViewModel.Reset();
                    var persons = (NEPersonParams)cmd.DeliveryParam;
                    // With no results, a blank keyword opens OpenClassWindow and a non-blank
                    // keyword shows a "nothing found" toast.
                    if (items == null || items.Count == 0)
                    {
                        if (String.IsNullOrWhiteSpace(persons.KeyWord))
                        {
                            OpenClassWindow.Show(Application.Current.MainWindow);
                        }
                        else
                        {
                            ToastMessage("没有找到内容");
                        }
                        return;
                    }

                    _listViewModel.Add(items);

                    break;
                case HandleType.Refresh:
                    // A refresh replaces the list and then applies the same empty-result handling
                    // as a first load.
                    _listViewModel.Reset();
                    _listViewModel.Add(items);
                    var dd = ((NEPersonParams)cmd.DeliveryParam);
                    if (items == null || items.Count == 0)
                    {
                        if (String.IsNullOrWhiteSpace(dd.KeyWord))
                        {
                            OpenClassWindow.Show(Application.Current.MainWindow);
                        }
                        else
                        {
                            ToastMessage("没有找到内容");
                        }
                        return;
                    }
                    break;
                case HandleType.IncreaseLoad:
                    // Page loads append without clearing.
                    _listViewModel.Add(items);
                    break;
            }
        }

        #endregion




        #region LoadState &ShowWaiting&Toast

        /// <summary>
        /// Loading shows the waiting layer in its loading look, Failed shows it in its failed look,
        /// and Success hides it.
        /// </summary>
        private void ShowLoadStateLayout(LoadState state)
        {
            switch (state)
            {
                case LoadState.Loading:
                    ShowListLoadWaiting(true, true);
                    break;
                case LoadState.Failed:
                    ShowListLoadWaiting(true, false);
                    break;
                case LoadState.Success:
                    ShowListLoadWaiting(false, null);
                    break;
            }

        }


        /// <summary>
        /// A null loading leaves the layer's look as it is and only sets its visibility.
        /// </summary>
        private void ShowListLoadWaiting(bool visible, bool? loading = null)
        {
            if (loading != null)
            {
                LoadingWaiting.SetLayoutState((bool)loading);
            }
            LoadingWaiting.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ToastMessage(string message)
        {
            // Toasts are suppressed while the control is collapsed.
            if (Visibility == Visibility.Collapsed)
            {
                return;
            }
            Toaster.Toast(this, message);
        }
        #endregion

        private void OnExtendMembers(object sender, RoutedEventArgs e)
        {
            // The button's Tag holds the class item; any other Tag is ignored.
            NEPersonClassListItemViewModel item = ((Button)sender).Tag as NEPersonClassListItemViewModel;
            if (item == null)
            {
                return;
            }
            item.IsExtend = !item.IsExtend;
        }

        
        private NEPresonListItemViewModel _itemViewModel;
        /// <summary>
        /// Clicks on anything but a person are ignored. Clicking the already selected person does
        /// nothing until Config clears the selection.
        /// </summary>
        private void ClickListBox_OnClickItem(ListBoxItem sender)
        {
            var itemViewModel = sender.Content as NEPresonListItemViewModel;
            if (itemViewModel == null)
            {
                return;
            }
            if (_itemViewModel == itemViewModel)
            {
                return;
            }
            _itemViewModel = itemViewModel;
            _delayTimer.Start();
        }


        private void PostNewNEPersonIsHavePermiss(int otherAccountId,int classId,string accId)
        {
            // accId travels in Tag because the result model is not read for it; the handler needs
            // it to delete the session.
            var command = new CommandOfNEPersonIsHavePermiss()
            {
                UriParam = new NEPersonPermissParams
                {
                    AccountId = App.UserConfigInfos().Id,
                    OtherAccountId = otherAccountId,
                    ClassId = classId,
                }
                ,
                Tag = accId,
            };
            command.NotifyResult += NEPersonIsHavePermiss_NotifyResult;
            BackgroudCommandManger.Start(command);
        }

        private void NEPersonIsHavePermiss_NotifyResult(Command cmd)
        {
            // A failed check is handled as a denied permission, using the class and account ids
            // from the request parameters.
            if (cmd.LoadResult == LoadResult.Failed)
            {
                LogHelper.Write(String.Format("PostNewNEPersonIsHavePermiss Error:{0}", cmd.GetErrorMessage()));
                var param = (NEPersonPermissParams)cmd.UriParam;
                OnRemovePersonMsg(param.ClassId,param.OtherAccountId,cmd.GetErrorMessage());
                return;
            }
            var model = (NEAccountOwnOtherModel)cmd.Model;
            // A lost class permission removes the entry and reloads the list, but no session is
            // deleted.
            if (!model.ClassHavePermiss)//班级无权限
            {
                OnRemovePersonMsg(model.ClassId, model.OtherAccountId, SiteConst.NoPermissionHint);
                FirstLoadClassPersonList();
                return;
            }
            if (!model.PersonHavePermiss)//学生无权限
            {
                string accId = (string)cmd.Tag;
                // The P2P session is deleted only when the RemovePersonMsg subscriber reports the
                // entry as removed. Either way the list reloads. When both permissions hold,
                // nothing further happens.
                if (OnRemovePersonMsg(model.ClassId, model.OtherAccountId, SiteConst.NoPermissionHint))
                {
                    WDTalkingManagerBridger.Instance().DeleteSession(NIM.Session.NIMSessionType.kNIMSessionTypeP2P, accId);
                }
                FirstLoadClassPersonList();
                return;
            }
        }



        private void PostNewNECreateAccount(int accountId)
        {
            // The message center stops taking input and the waiting layer is shown until
            // NECreateAccount_NotifyResult runs.
            if (_control != null)
            {
                _control.IsHitTestVisible = false;
            }
            LoadingWaiting.Visibility = Visibility.Visible;
            var command = new CommandOfNECreateAccount()
            {
                UriParam = accountId
                ,
                Tag = _itemViewModel.ClassId,
            };
            command.NotifyResult += NECreateAccount_NotifyResult;
            BusinessCommandManager.Start(command);
        }

        private void NECreateAccount_NotifyResult(Command cmd)
        {
            // Input and the waiting layer are restored on success and failure alike.
            if (_control != null)
            {
                _control.IsHitTestVisible = true;
            }
            LoadingWaiting.Visibility = Visibility.Collapsed;
            if (cmd.LoadResult == LoadResult.Failed)
            {
                ToastMessage(cmd.GetErrorMessage());
                return;
            }
            var model=(NetEaseModel)(cmd.Model);
            // UriParam is the account id sent in PostNewNECreateAccount. The new accid is written
            // into the list, and the steps below read _itemViewModel.AccId. They see the new value
            // when the clicked item is one of the list's person objects.
            UpdateStudentAccId((int)cmd.UriParam, model.accid);
          
            OnSelectPresonMsg(_itemViewModel);
            PostNewNEPersonIsHavePermiss(_itemViewModel.AccountId, _itemViewModel.ClassId, _itemViewModel.AccId);
        }

        /// <summary>
        /// 更新学生账户
        /// </summary>
        /// <param name="accountId"></param>
        /// <param name="accId"></param>
        private void UpdateStudentAccId(int accountId, string accId)
        {
            // The inner loop stops at the first match within a class, but every class is searched,
            // so a person listed under several classes is updated in each one.
            foreach (var item in _listViewModel.Items)
            {
                foreach (var person in item.Items)
                {
                    if (person.AccountId == accountId)
                    {
                        person.AccId = accId;
                        break;
                    }
                }
            }
        }
    }
}
