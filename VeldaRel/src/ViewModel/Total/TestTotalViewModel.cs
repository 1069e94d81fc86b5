using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using VeldaRel.Business.Model;
using VeldaRel.Common.Other;
using VeldaRel.Views.Teacher.MyClass;
using VeldaRel.Views.Teacher.MyClass.Total;

namespace VeldaRel.ViewModel.Total
{
    /// <summary>
    /// 班级课件的测验统计：总参与率、总正确率与每道题的统计
    /// </summary>
    public class TestTotalViewModel : BindableBase
    {
        private float _totalAnswerRatio;
        private float _totalCorrentRatio;

        public float TotalAnswerRatio
        {
            get { return _totalAnswerRatio; }
            set { SetProperty(ref _totalAnswerRatio, value); }
        }

        public float TotalCorrentRatio
        {
            get { return _totalCorrentRatio; }
            set { SetProperty(ref _totalCorrentRatio, value); }
        }

        public ObservableCollection<TestTotalInfos> Items { get; } = new ObservableCollection<TestTotalInfos>();

        /// <summary>
        /// 比率由百分数换算为小数
        /// </summary>
        public void Add(IList<ClassCourseQuestionStatListModel> list)
        {
            foreach (var t in list)
            {
                Items.Add(new TestTotalInfos
                {
                    Index = Items.Count,
                    Id = t.QuestionId,
                    QuestionType = t.QuestionType,
                    BigQuestionNo = t.BigQuestionNo,
                    SmallQuestionNo = t.SmallQuestionNo,
                    AnswerRatio = t.ResponseRate / 100,
                    CorrentRatio = t.AccurateRate / 100
                });
            }
        }

        public IList<QuestionTestTotalItemInfo> GetTotalInfoList()
        {
            // Every item must be a QuestionTestTotalItemInfo, or the cast throws when ToList runs.
            return Items.Cast<QuestionTestTotalItemInfo>().ToList();
        }

        public void Reset()
        {
            // Add never sets the two totals, so they are assigned on their own.
            TotalAnswerRatio = 0;
            TotalCorrentRatio = 0;
            Items.Clear();
        }
    }
}
