using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using VeldaRel.Bridger;
using VeldaRel.Bridger.Common;
using VeldaRel.Bridger.Course;
using VeldaRel.Business.Enum;
using VeldaRel.Common.Const;
using VeldaRel.ViewModel.Other;

namespace VeldaRel.ViewModel.Question
{
    /// <summary>
    /// 本地题库：按页读取试题（新的在前），并在 UI 线程上跟随题库的追加、删除与清空。
    /// </summary>
    public class LocalQuestionListViewModel : BasePageList
    {
        private readonly ObservableCollection<QuestionItemInfo> _items = new ObservableCollection<QuestionItemInfo>();
        private DradarelQuestionManager _manager;
        private DradarelQuestionManager _searchManager;
        private string _key;
        private int _index;

        /// <summary>
        /// 通知题库顺序变化
        /// </summary>
        public event SequenceChangedEventHandle SequenceChanged;

        /// <summary>
        /// With a null manager no events are hooked and every public method returns early.
        /// </summary>
        public LocalQuestionListViewModel(DradarelClientType userType, DradarelQuestionManager manager)
        {
            _manager = manager;
            if (_manager == null) return;
            _manager.QuestionAppended += Manager_QuestionAppended;
            _manager.QuestionRemoved += Manager_QuestionRemoved;
            _manager.AllQuestionRemoved += Manager_AllQuestionRemoved;
            _manager.SequenceChanged += Manager_SequenceChanged;
        }

        public ObservableCollection<QuestionItemInfo> Items
        {
            get { return _items; }
        }

        /// <summary>
        /// 已经加载的数目
        /// </summary>
        public int Index
        {
            get { return _index; }
        }

        public DradarelQuestionManager QuestionManager()
        {
            return _manager;
        }

        /// <summary>
        /// 按关键字搜索；关键字为空时读取整个题库
        /// </summary>
        public void Search(string key)
        {
            if (_manager == null) return;
            _key = key;
            // An empty key only points Get back at the full manager; the last search result stays
            // open until the next search or Dispose.
            if (string.IsNullOrWhiteSpace(key)) return;
            if (_searchManager != null)
            {
                // Only one search result is held, and each one is created on the same path, so the
                // previous one is disposed before a new one is made.
                _searchManager.Dispose();
            }
            _searchManager = new DradarelQuestionManager(SitePathConst.SearchedQuestionPath, 0);
            _manager.Search(_searchManager, key);
        }

        /// <summary>
        /// 从 index 起读取 pageCount 道试题并加入列表
        /// </summary>
        public List<DradarelQuestion> Get(int index, int pageCount)
        {
            DradarelQuestionManager manager = string.IsNullOrWhiteSpace(_key) ? _manager : _searchManager;
            if (manager == null || index < 0 || pageCount <= 0) return null;

            var list = new List<DradarelQuestion>();
            // Position 0 in the manager is the oldest question, so index counts back from the end.
            // For example, with Count 10, index 0 and pageCount 4, i runs 9, 8, 7, 6. If index is
            // at least Count, the loop runs zero times and the result is empty.
            int start = manager.Count() - 1 - index;
            int end = start - pageCount + 1;
            if (end < 0) end = 0;
            for (int i = start; i >= end; --i)
            {
                DradarelQuestion question = manager.Question(i);
                // Questions that cannot be read are skipped, so a page can hold fewer than
                // pageCount questions. _index moves only by those actually added.
                if (question == null) continue;
                AddQuestion(question, false);
                list.Add(question);
            }
            return list;
        }

        /// <summary>
        /// 从题库删除；列表随题库的删除事件更新
        /// </summary>
        public void Remove(List<QuestionItemInfo> list)
        {
            if (_manager == null || list == null) return;
            foreach (QuestionItemInfo item in list)
            {
                DradarelQuestion question = _manager.Find(item.Guid);
                if (question != null)
                {
                    // The list is not changed here. Manager_QuestionRemoved drops the item and
                    // lowers _index when the manager raises the event.
                    _manager.Remove(question);
                }
            }
        }

        public void Reset()
        {
            _items.Clear();
            _index = 0;
        }

        /// <summary>
        /// The main manager comes from the caller and is only unhooked. The search manager is
        /// created here, so it is disposed here.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (_manager != null)
            {
                _manager.QuestionAppended -= Manager_QuestionAppended;
                _manager.QuestionRemoved -= Manager_QuestionRemoved;
                _manager.AllQuestionRemoved -= Manager_AllQuestionRemoved;
                _manager.SequenceChanged -= Manager_SequenceChanged;
                _manager = null;
            }
            if (_searchManager != null)
            {
                _searchManager.Dispose();
                _searchManager = null;
            }
            base.Dispose(disposing);
        }

        private void AddQuestion(DradarelQuestion question, bool top)
        {
            var item = new QuestionItemInfo
            {
                Guid = question.QuestionGuid(),
                Name = question.Name(),
                PublishTime = question.CreateTime(),
                Type = QuestionSourceType.Local
            };
            if (top)
            {
                _items.Insert(0, item);
            }
            else
            {
                _items.Add(item);
            }
            // Appended questions go to the top and also raise _index, so the next Get keeps the
            // same start. For example, Count 10 and _index 4 give start 5; after one append, Count
            // 11 and _index 5 still give start 5.
            _index++;
        }

        private void Manager_QuestionAppended(DradarelQuestion question)
        {
            // Manager events can arrive on other threads. They are re-raised on the UI thread with
            // a blocking Invoke, because the bound collection must change there.
            if (Application.Current.Dispatcher.CheckAccess())
            {
                AddQuestion(question, true);
            }
            else
            {
                Application.Current.Dispatcher.Invoke(new DradarelQuestionManager.QuestionAppendedEventHandle(Manager_QuestionAppended), question);
            }
        }

        private void Manager_QuestionRemoved(DradarelQuestion question)
        {
            if (Application.Current.Dispatcher.CheckAccess())
            {
                string guid = question.QuestionGuid();
                QuestionItemInfo item = _items.FirstOrDefault(t => t.Guid == guid);
                // A question never loaded into the list has no item, and _index stays the same.
                if (item == null) return;
                _items.Remove(item);
                _index--;
            }
            else
            {
                Application.Current.Dispatcher.Invoke(new DradarelQuestionManager.QuestionRemovedEventHandle(Manager_QuestionRemoved), question);
            }
        }

        private void Manager_AllQuestionRemoved()
        {
            if (Application.Current.Dispatcher.CheckAccess())
            {
                Reset();
            }
            else
            {
                Application.Current.Dispatcher.Invoke(new AllQuestionRemovedEventHandle(Manager_AllQuestionRemoved));
            }
        }

        private void Manager_SequenceChanged()
        {
            if (Application.Current.Dispatcher.CheckAccess())
            {
                SequenceChanged?.Invoke();
            }
            else
            {
                Application.Current.Dispatcher.Invoke(new SequenceChangedEventHandle(Manager_SequenceChanged));
            }
        }
    }
}
