namespace VeldaRel.Views.Student.MyClass
{
    /// <summary>
    /// 提交习题结束
    /// </summary>
    /// <param name="courseId"></param>
    /// <param name="answerCount"></param>
    public delegate void SubmitQuestionEndEventHandle(int courseId, int answerCount);
}
