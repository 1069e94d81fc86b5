/*
 * Fetches one question by id with a GET and post-processes it after the shared response handling.
 * The picture path gets the question thumbnail root prepended, and the option text is decoded into
 * a list. Subclasses differ only in the CmdType they pass in, which becomes Uid, or in the
 * endpoint.
 */
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;
using VeldaRel.Common.Other;
using VeldaRel.ViewModel.Account;

namespace VeldaRel.Business.Cmd
{
	public class BaseCommandOfGetQuestionInfo : Command<ClientResult<QuestionDetailModel>>
	{
		public BaseCommandOfGetQuestionInfo(CmdType type)
		{
			Uid = (int) type;
			WithoutToken = false;
			Type = RequestType.Get;
		}

		public override string Uri()
		{
			// UriParam must hold the question id as an int; this cast is an unboxing, so a long or
			// a string there throws.
			return "api/Question/GetQuestionById/" + (int)UriParam;
		}

		protected override void HandleResponseContent(string json)
		{
			base.HandleResponseContent(json);
			if (LoadResult != LoadResult.Failed)
			{
				var m = (QuestionDetailModel) Model;
				var url = PublicBusiness.RootUrlListModel.QuestionThumbnailRootUrl;
				if (!string.IsNullOrWhiteSpace(url) && !string.IsNullOrWhiteSpace(m.PicUrl))
				{
					m.PicUrl = url + m.PicUrl;
				}
				var content = m.OptionContent;
				m.Options = ContentDecoder.StringToOptionList(content);
				LoadResult = LoadResult.Successed;
			}
		}
	}

	public class CommandOfTestDetailsQuestionInfosOfMyClassInTeacher : BaseCommandOfGetQuestionInfo
	{
		public CommandOfTestDetailsQuestionInfosOfMyClassInTeacher() : base(CmdType.TestDetailsOfMyClassInTeacher)
		{
		}
	}
}
