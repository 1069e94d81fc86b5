/*
 * Turns a four-level filter tree of schools, stages, grades and subjects into a parallel tree of
 * level models. Each ConvertTo overload maps one level's Id and Name, then recurses into the child
 * list by calling the overload whose parameter type matches that list. The recursion ends at
 * subjects, which have no children. The level models share one base holding Id and Name, and each
 * subclass adds an Items list typed to the level beneath it.
 */
using System.Collections.Generic;
using System.Linq;
using VeldaRel.Business.Model;

namespace VeldaRel.Views.Common.Query
{
    /// <summary>
    /// 筛选转换
    /// </summary>
    public class FilterConvert
    {
        /// <summary>
        /// This is the entry point for a whole tree. A null list here or at any nested level makes
        /// Select throw ArgumentNullException, while an empty list yields an empty result.
        /// </summary>
        public static List<SchoolLevelModel> ConvertTo(IList<SchoolFilterModel> items)
        {
            var ss = items.Select(t => new SchoolLevelModel
                                           {
                                               Id = t.SchoolId, 
                                               Name = t.SchoolName, 
                                               Items = ConvertTo(t.SchoolStageList)
                                           }).ToList();
            return ss;
        }

        public static List<StageLevelModel> ConvertTo(IList<StageFilterModel> items)
        {
            var ss = items.Select(t => new StageLevelModel
            {
                Id = t.SchoolStageId,
                Name = t.SchoolStageName,
                Items = ConvertTo(t.GradeList)
            }).ToList();
            return ss;
        }

        public static List<GradeLevelModel> ConvertTo(IList<GradeFilterModel> items)
        {
            var ss = items.Select(t => new GradeLevelModel
            {
                Id = t.GradeId,
                Name = t.GradeName,
                Items = ConvertTo(t.SubjectList)
            }).ToList();
            return ss;
        }

        public static List<SubjectLevelModel> ConvertTo(IList<SubjectFilterModel> list)
        {
            var ss = list.Select(t => new SubjectLevelModel
            {
                Id = t.SubjectId,
                Name = t.SubjectName
            }).ToList();
            return ss;
        }
    }

    #region Data

    /// <summary>
    /// 一级学科筛选
    /// </summary>
    public class SubjectLevelModel
    {
        public int Id { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// Compares only Id, so two entries with the same Id and different Names count as equal.
        /// </summary>
        public bool Equals(SubjectLevelModel x, SubjectLevelModel y)
        {
            return x.Id == y.Id;
        }

        public int GetHashCode(SubjectLevelModel obj)
        {
            return obj.ToString().GetHashCode();
        }
    }

    /// <summary>
    /// 二级学科筛选
    /// </summary>
    public class GradeLevelModel : SubjectLevelModel
    {
        /// <summary>
        /// Holds the subjects under this grade; the stage and school levels below follow the same
        /// pattern one level up.
        /// </summary>
        public IList<SubjectLevelModel> Items { get; set; }
    }

    /// <summary>
    /// 三级学科筛选
    /// </summary>
    public class StageLevelModel : SubjectLevelModel
    {
        public IList<GradeLevelModel> Items { get; set; }
    }

    /// <summary>
    /// 四级学科筛选
    /// </summary>
    public class SchoolLevelModel : SubjectLevelModel
    {
        public List<StageLevelModel> Items { get; set; }
    }


    #endregion
}
