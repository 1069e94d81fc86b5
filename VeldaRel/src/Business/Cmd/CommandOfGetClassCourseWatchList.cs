/*
 * Groups the teacher's class course statistics requests. Each is a GET whose UriParam must be a
 * ClassCourseDetailsParams, and each puts ClassId and CourseId into the query of its own endpoint.
 * None overrides the response handling, so each result comes from the base handler's parsing
 * alone. All of them use Uid 12.
 */
using System.Collections.Generic;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;

namespace VeldaRel.Business.Cmd
{
	public class CommandOfGetClassCourseWatchListOfMyClassInTeacher : Command<ClientResult<IList<ClassCourseWatchModel>>>
	{
		public CommandOfGetClassCourseWatchListOfMyClassInTeacher()
		{
			Uid = 12;
			WithoutToken = false;
			Type = RequestType.Get;
		}

		public override string Uri()
		{
			var p = (ClassCourseDetailsParams) UriParam;
			var u = "api/Teacher/GetValidWatchStatiByDateList?classId=" + p.ClassId + "&courseId=" + p.CourseId;
			return u;
		}
	}

	/// <summary>
	/// Inherits from the watch list command, so it keeps the IList&lt;ClassCourseWatchModel&gt;
	/// result type and only the endpoint changes.
	/// </summary>
	public class CommandOfGetClassCourseAnswerTimeListOfMyClassInTeacher : CommandOfGetClassCourseWatchListOfMyClassInTeacher
	{
		/// <summary>
		/// The base constructor already sets these same values, so repeating them changes nothing.
		/// </summary>
		public CommandOfGetClassCourseAnswerTimeListOfMyClassInTeacher()
		{
			Uid = 12;
			WithoutToken = false;
			Type = RequestType.Get;
		}

		public override string Uri()
		{
			var p = (ClassCourseDetailsParams) UriParam;
			var u = "api/Teacher/GetAnswerStatiByDateList?classId=" + p.ClassId + "&courseId=" + p.CourseId;
			return u;
		}
	}

	/// <summary>
	/// Unlike the two list commands above, this one and the next parse a single model rather than a
	/// list.
	/// </summary>
	public class CommandOfGetClassCourseAnswerDurationListOfMyClassInTeacher : Command<ClientResult<ClassCourseAnswerDurationModel>>
	{
		public CommandOfGetClassCourseAnswerDurationListOfMyClassInTeacher()
		{
			Uid = 12;
			WithoutToken = false;
			Type = RequestType.Get;
		}

		public override string Uri()
		{
			var p = (ClassCourseDetailsParams) UriParam;
			var u = "api/Teacher/GetAnswerStatiByDurationList?classId=" + p.ClassId + "&courseId=" + p.CourseId;
			return u;
		}
	}

	public class CommandOfGetClassCourseWatchCountListOfMyClassInTeacher : Command<ClientResult<ClassCourseWatchCountModel>>
	{
		public CommandOfGetClassCourseWatchCountListOfMyClassInTeacher()
		{
			Uid = 12;
			WithoutToken = false;
			Type = RequestType.Get;
		}

		public override string Uri()
		{
			var p = (ClassCourseDetailsParams) UriParam;
			var u = "api/Teacher/GetWatchCountStatiByCountList?classId=" + p.ClassId + "&courseId=" + p.CourseId;
			return u;
		}
	}
	/// <summary>
	/// The objective and subjective statistics both parse into IList&lt;WatchCountStatiModel&gt;
	/// and differ only in endpoint.
	/// </summary>
	public class CommandOfGetObjectiveStatiByCorrectRateList : Command<ClientResult<IList<WatchCountStatiModel>>>
	{
		public CommandOfGetObjectiveStatiByCorrectRateList()
		{
			Uid = 12;
			WithoutToken = false;
			Type = RequestType.Get;
		}

		public override string Uri()
		{
			var p = (ClassCourseDetailsParams)UriParam;
			var u = "api/Teacher/GetObjectiveStatiByCorrectRateList?classId=" + p.ClassId + "&courseId=" + p.CourseId;
			return u;
		}
	}
    public class CommandOfGetSubjectiveStatiByScoreList : Command<ClientResult<IList<WatchCountStatiModel>>>
	{
		public CommandOfGetSubjectiveStatiByScoreList()
		{
			Uid = 12;
			WithoutToken = false;
			Type = RequestType.Get;
		}

		public override string Uri()
		{
			var p = (ClassCourseDetailsParams)UriParam;
			var u = "api/Teacher/GetSubjectiveStatiByScoreList?classId=" + p.ClassId + "&courseId=" + p.CourseId;
			return u;
		}
	}


   
}
