namespace VeldaRel.Business.Upload
{
    /// <summary>
    /// Failed is 0, so an unset result reads as failed.
    /// </summary>
    public enum UploadActivityResultType
    {
        /// <summary>
        /// 通知给用户该动作失败
        /// </summary>
        Failed,

        /// <summary>
        /// 通知活动上传成功
        /// </summary>
        Completed,

        /// <summary>
        /// 通知用户活动已被取消
        /// </summary>
        Cancel
    }
}
