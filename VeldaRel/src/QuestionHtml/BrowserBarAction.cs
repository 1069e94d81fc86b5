namespace VeldaRel.QuestionHtml
{
    /// <summary>
    /// 客户端按钮状态
    /// </summary>
    public enum BrowserBarAction
    {
        /// <summary>
        /// Later members count on from 0, so PenColor is 7, and reordering shifts every later
        /// value.
        /// </summary>
        Photo = 0,//拍照上传
        Picture, //图片
        Hand, //手型
        Undo, //撤销
        Redo,	//重做
        PenMode, //画笔模式
        PenSize, //画笔粗细
        PenColor //画笔颜色
    } 
}
