namespace VeldaRel.Pages.ClassTest
{
    ///<summary>
    ///测验上传部分类型
    ///</summary>
    public enum UploadPartType
    {
        ///<summary>
        ///验证测试是否合法
        ///</summary>
        CheckActivityInfo = 0,

        ///<summary>
        ///上传测试包
        ///</summary>
        UploadActivityContent,

        ///<summary>
        ///上传测试Info信息
        ///</summary>
        AddActivityInfo,

        ///<summary>
        ///上传测试题目包
        ///</summary>
        UploadQuestion,

        ///<summary>
        ///上传测试题目
        ///</summary>
        AddQuestion,

        ///<summary>
        ///上传测试题目信息
        ///</summary>
        AddQuestionInfo,

        ///<summary>
        ///查看抢答信息
        ///</summary>
        CheckQuestionAnswerInfo,

        ///<summary>
        ///查看是否可以重复回答
        ///</summary>
        SubmitAnswer,

        ///<summary>
        ///上传答题包
        ///</summary>
        UploadAnswerPackage,

        ///<summary>
        ///添加学生测试答案
        ///</summary>
        AddStudentActivityAnswers,

        /// <summary>
        /// 更新课堂测试的答案锁定状态
        /// </summary>
        UpdateActivityIsFreeze,

        /// <summary>
        /// 完成上传
        /// </summary>
        Compeleted
    }
}
