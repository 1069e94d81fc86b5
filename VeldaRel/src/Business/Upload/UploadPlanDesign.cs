/*
 * Result values and a completion callback, with an error message, for the plan and design upload.
 */
namespace VeldaRel.Business.Upload
{
    public enum UploadPlanResultType
    {
        Failed,
        Successed,
        Cancel
    }

    /// <summary>
    ///  方案、教案上传事件
    /// </summary>
    public delegate void UploadPlanDesignCompletedEventHandle(UploadPlanResultType action, string errorMessage);

}
