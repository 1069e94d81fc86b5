using System;
namespace VeldaRel.Business.Enum
{
    public enum QuestionType
    {
        /// <summary>
        /// Values are implicit: None is 0 and the default, and Listen is 10. Inserting a member
        /// renumbers every member after it.
        /// </summary>
        None,                     //未设置类型
        SingleChoice,             //单选
        MultipleChoice,           //多选
        Subjective,               //问答
        SingleVote,               //单项投票
        MultipleVote,             //多项投票
        Survey,                   //问卷
        TrueOrFalse,              //判断
        Adventitious,             //填空
        Comprehensive,            //综合
        Listen,                   //听后回答
    }
}
