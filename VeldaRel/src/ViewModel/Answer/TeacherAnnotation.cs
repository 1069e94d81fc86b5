using VeldaRel.Bridger;

namespace VeldaRel.ViewModel.Answer
{
    /// <summary>
    /// 教师批阅的一个学生：答题包（批注写在其中）与得分
    /// </summary>
    public class TeacherAnnotation
    {
        /// <summary>
        /// 学生Id
        /// </summary>
        public int Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// 得分在分数列表中的位置，-1 为未打分
        /// </summary>
        public int Score { get; set; } = -1;

        public string AnswerFileUrl { get; set; }

        public string AnswerFileGuid { get; set; }

        /// <summary>
        /// long here, while AnswerItemViewModel keeps the version as int.
        /// </summary>
        public long AnswerFileVersion { get; set; }

        public DradarelAnswerPackage AnswerPackage { get; set; }

        /// <summary>
        /// 批注包是否修改过（未上传）
        /// </summary>
        public bool MarkingPackageChanged { get; set; }

        /// <summary>
        /// Used as the display text in the student list.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
