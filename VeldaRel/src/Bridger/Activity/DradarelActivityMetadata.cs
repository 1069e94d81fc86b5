using System;
using System.Collections.Generic;
using VeldaRel.Log;

namespace VeldaRel.Bridger.Activity
{
	#region 学生

	/// <summary>
	/// 学生
	/// </summary>
	public class ActivityStudent
	{
		/// <summary>
		///获取或设置学生编号
		/// </summary>
		public int id { get; set; }
		/// <summary>
		///获取或设置学生姓名
		/// </summary>
		public string  name { get; set; }
	}

	#endregion
	
	#region 课堂活动数据统计

	/// <summary>
	/// 课堂活动某学生的数据统计
	/// </summary>
	public class  ActivityQuestionStatBaseModel
	{
		/// <summary>
		///获取或设置获取本题目的作答比例
		/// </summary>
		public float answered_rate { get; set; }
		/// <summary>
		///获取或设置获取本题目的正确作答比例
		/// </summary>
		public float correct_rate { get; set; }
		/// <summary>
		///获取或设置获取本题目的题型
		///对应于发布的题型，有枚举qc_ListQuestion：1-单选、2-多选、3-不定项、6-判断、10填空
		/// </summary>
		public float question_type { get; set; }
	}
 
	/// <summary>
	/// 课堂活动某题的数据统计的答题情况
	/// </summary>
	public class ActivityQuestionStatAnswerList
	{
		/// <summary>
		///<summary>获取或设置获取答对或答错学生总数</summary>
		/// </summary>
		public int student_count { get; set; }
		/// <summary>
		///<summary>获取或设置</summary>
		/// </summary>
		public IList<ActivityStudent> student_list { get; set; }
		/// <summary>
		///<summary>获取或设置获取答对或答错学生总数比率</summary>
		/// </summary>
		public float student_rate { get; set; }
	}

	/// <summary>
	/// 课堂活动某题的数据统计的错误作答情况，错误作答定义即被老师批改判定为没有答对或不完整
	/// </summary>
	public class ActivityQuestionStatErrorAnswerStudentList
	{
		/// <summary>
		///<summary>获取或设置错误作答的学生记录</summary>
		/// </summary>
		public IList<int> student_list { get; set; }
	}

	/// <summary>
	/// 课堂活动某题的数据统计的没有作答情况
	/// </summary>
	public class ActivityQuestionStatNoAnswerStudentList
	{
		/// <summary>
		///<summary>获取或设置没有作答的学生记录</summary>
		/// </summary>
		public IList<int> student_list { get; set; }
	}

	#endregion
	
	#region 课堂活动课堂控制

	/// <summary>
	/// 课堂活动课堂控制t，分屏锁屏树状结构中的学生数据
	/// </summary>
	public class StudentTreeItem
	{
		/// <summary>
		///<summary>获取或设置学生姓名</summary>
		/// </summary>
		public string  name { get; set; }
		/// <summary>
		///<summary>获取或设置学生ID</summary>
		/// </summary>
		public int  id { get; set; }
		/// <summary>
		///<summary>获取或设置学生状态颜色00000000：空闲 ffffffff：作答</summary>
		/// </summary>
		public String  color { get; set; }
		/// <summary>
		///<summary>获取或设置网络状态</summary>
		/// </summary>
		public float net_state { get; set; }
	}

	/// <summary>
	/// 课堂活动课堂控制，分屏锁屏树状结构
	/// </summary>
	public class AtivityTreeInfo
	{

		/// <summary>
		///<summary>获取或设置离线学生数量</summary>
		/// </summary>
		public int offline_count { get; set; }

		/// <summary>
		///<summary>获取或设置在线学生数量</summary>
		/// </summary>
		public int online_count { get; set; }


		/// <summary>
		///<summary>获取或设置老师数据</summary>
		/// </summary>
		public StudentTreeItem  owner { get; set; }

		/// <summary>
		///<summary>获取或设置学生列表</summary>
		/// </summary>
		public IList<StudentTreeItem> student_list { get; set; }
	}
	#endregion;
	
}
