/*
 * Answer upload result; Failed is 0, so an unset value means failure.
 */
namespace VeldaRel.Business.Upload
{
    public enum UploadAnswerResultType
    {
        Failed,
        Suc
    }
}
