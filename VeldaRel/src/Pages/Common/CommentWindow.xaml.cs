/*
 * A plain data holder of public fields with no logic of its own, carrying ratings, role and
 * permission flags, a comment mode and an info flag; nothing here keeps the fields consistent with
 * one another.
 */
using System.Windows;
using System.Windows.Controls;
using VeldaRel.Business;
using VeldaRel.Business.Enum;
using VeldaRel.Log;

namespace VeldaRel.Pages.Common
{
    public class CommentConfigInfo
    {
        #region Vars

        // 评分
        public double Rating;
        public double RatingOfTeacher;
        public double RatingOfStudent;
        public bool IsStudent;
        // 是否允许评论
        public bool IsComment;
        // 模式
        public CommentMode Mode;
        public bool IsGetInfo;

        #endregion
    }
}
