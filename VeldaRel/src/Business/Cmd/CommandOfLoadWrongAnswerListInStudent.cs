/*
 * Loads a page of a student's unanswered or wrong questions by POST. PostParam sends a copy of
 * WrongTitleParams with the keyword encoded. HandleResponseContent sets LoadResult from how full
 * the returned page is.
 */
using System;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;

namespace VeldaRel.Business.Cmd
{
    public class CommandOfLoadWrongAnswerListInStudent : Command<ClientResult<PagedList<WrongQuestionListModel>>>
    {
        public CommandOfLoadWrongAnswerListInStudent()
        {
            this.Uid = (int)CmdType.LoadWrongAnswerListInStudent;
            this.WithoutToken = false;
            this.Type = RequestType.Post;
        }
        public override string Uri()
        {
            return "api/Student/LoadNoAnswerList";
        }

        public override object PostParam()
        {
            var oldParam = (WrongTitleParams)DeliveryParam;

            // Nine fields are copied into a new object, and only KeyWord passes through
            // GetUrlUtf8String. The caller's DeliveryParam keeps its raw keyword.
            WrongTitleParams title = new WrongTitleParams
            {
                StudentId = oldParam.StudentId,
                SubjectId = oldParam.SubjectId,
                PageIndex = oldParam.PageIndex,
                PageSize = oldParam.PageSize,
                KeyWord = Bridger.Common.DradarelStringConverter.GetUrlUtf8String(oldParam.KeyWord),
                Type = oldParam.Type,
                SchoolStageId = oldParam.SchoolStageId,
                GradeId = oldParam.GradeId,
                QuestionType = oldParam.QuestionType,
            };
            return title;
        }
        protected override void HandleResponseContent(string json)
        {
            base.HandleResponseContent(json);
            if (LoadResult != Enum.LoadResult.Failed)
            {
                var model = (PagedList<WrongQuestionListModel>)Model;
                // For example, PageIndex 2 and PageSize 20 with 20 items gives Successed, and with
                // 11 items gives SomeMore.
                LoadResult = model.PageIndex < 1 || model.Items.Count >= model.PageSize ? Enum.LoadResult.Successed : Enum.LoadResult.SomeMore;
            }
        }
    }
}
