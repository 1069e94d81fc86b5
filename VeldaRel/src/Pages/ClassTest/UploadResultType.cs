namespace VeldaRel.Pages.ClassTest
{
    /// <summary>
    /// Values are Failed 0, Completed 1 and Cancel 2.
    /// </summary>
    public enum UploadResultType
    {
        Failed,//失败
        Completed,//成功
        Cancel//取消
    }
}
