namespace VeldaRel.Business.Model
{
    /// <summary>
    /// 一个学生对一道测验题的作答
    /// </summary>
    public class ClassCourseQuestionStatDetailModel
    {
        /// <summary>
        /// 客观题为所选答案，-1 为主观题已作答，-2 为未作答
        /// </summary>
        public int Answer { get; set; }

        public string AnswerPic { get; set; }

        public int StudentId { get; set; }

        public string StudentName { get; set; }
    }
}
