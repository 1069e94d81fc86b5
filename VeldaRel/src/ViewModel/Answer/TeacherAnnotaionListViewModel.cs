using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using VeldaRel.Business.Model;

namespace VeldaRel.ViewModel.Answer
{
    /// <summary>
    /// 批阅的学生列表与当前批阅的学生
    /// </summary>
    public class TeacherAnnotaionListViewModel
    {
        public ObservableCollection<TeacherAnnotation> Annotations { get; } = new ObservableCollection<TeacherAnnotation>();

        public TeacherAnnotation Annotation { get; set; }

        public void SetStudentList(IList<AnswerStudent> list)
        {
            // Also clears the current Annotation, which may refer to a removed entry.
            Clear();
            foreach (var t in list)
            {
                // Each new entry starts unscored (Score -1) and without a package.
                Annotations.Add(new TeacherAnnotation { Id = t.Id, Name = t.Name });
            }
        }

        /// <summary>
        /// 填入服务器返回的答题包与得分
        /// </summary>
        public void SetAnswerList(IList<NotationModel> list)
        {
            // A null list changes nothing.
            if (list == null) return;
            foreach (var model in list)
            {
                // Matched by student id. Server entries for students not in the list are skipped.
                // For a repeated id the last entry wins.
                var item = Annotations.FirstOrDefault(t => t.Id == model.StudentId);
                if (item == null) continue;
                item.AnswerFileUrl = model.AnswerFile;
                item.AnswerFileGuid = model.SubjectiveGuid;
                item.AnswerFileVersion = model.SubjectiveVersion;
                item.Score = model.Score;
            }
        }

        public void Clear()
        {
            Annotations.Clear();
            Annotation = null;
        }
    }
}
