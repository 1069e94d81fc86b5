/*
 * Upload stages numbered 0 to 11 in listed order, ending with Compeleted; inserting a member
 * shifts the value of every later one.
 */
namespace VeldaRel.Business.Upload
{
    public enum UploadActivityPartType
    {
        CheckActivityInfo,
        UploadActivityContent,
        AddActivityInfo,
        UploadQuestion,
        AddQuestion,
        AddQuestionInfo,
        CheckQuestionAnswerInfo,
        SubmitAnswer,
        UploadAnswerPackage,
        AddStudentActivityAnswers,
        UpdateActivityIsFreeze,
        Compeleted
    }
}
