/*
 * Holds a grade filter (id, name and a success flag) and formats its name as a query description.
 */
using VeldaRel.Bridger;
using VeldaRel.Business;

namespace VeldaRel.Pages.Common
{
	public class GradeQuery
	{
		public int GradeId;
		public string GradeName;
		public bool Suc;

		/// <summary>
		/// A blank name or the 全部 label returns 全部; any other name comes back followed by one
		/// space.
		/// </summary>
		public string GetQueryDes()
		{
			if (GradeName == "全部" || string.IsNullOrWhiteSpace(GradeName))
			{
				return "全部";
			}
			string des = string.Empty;
		
			if (GradeName != "全部" && !string.IsNullOrWhiteSpace(GradeName))
			{
				des += GradeName + " ";
			}
			return des;
		}
	}

}
