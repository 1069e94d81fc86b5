/*
 * Loads the subjects of a student's class by GET with a ClassSubjectListOfStudentParam. It then
 * fills each item's SubjectName from its SubjectId through PublicBusiness.GetSubjectName before
 * marking the load Successed.
 */
using System.Collections.Generic;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using VeldaRel.ViewModel.Account;

namespace VeldaRel.Business.Cmd
{
	public class CommandOfClassDetailsIsListInfoOfMyClassInStudent : Command<ClientResult<IList<ClassSubjectModel>>>
	{
		public CommandOfClassDetailsIsListInfoOfMyClassInStudent()
		{
			Uid = 23;
			WithoutToken = false;
			Type = RequestType.Get;
		}

		public override string Uri()
		{
			var p = (ClassSubjectListOfStudentParam)UriParam;
			return "api/Student/GetClassSubjectList?classId=" + p.ClassId + "&studentId=" + p.StudentId;
		}

		protected override void HandleResponseContent(string json)
		{
			base.HandleResponseContent(json);
			// Skipped when the base handler reported Failed, so Model is only cast and walked on a
			// parsed response.
			if(LoadResult!=LoadResult.Failed)
			{
				var m = (IList<ClassSubjectModel>) Model;
				foreach (var item in m)
				{
					item.SubjectName = PublicBusiness.GetSubjectName(item.SubjectId);
				}
				Model = m;
				LoadResult = LoadResult.Successed;
			}
		}
	}
}
