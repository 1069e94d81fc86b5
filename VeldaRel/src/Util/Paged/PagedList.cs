/*
 * Holds one page of results together with its paging totals; PagedListExtend adds an Attach slot
 * for extra data.
 */
using System;
using System.Collections.Generic;

namespace VeldaRel.Business.Model
{
    public class PagedList<T>
    {
        public PagedList()
        {
            // Items starts as an empty list, so CurrentPageSize works before any assignment.
            Items = new List<T>();
        }


        /// <summary>
        /// 当前第几页(从0开始计数)
        /// </summary>
        public Int64 PageIndex { get; set; }


        /// <summary>
        /// 每页多少数量
        /// </summary>
        public Int64 PageSize { get; set; }

        /// <summary>
        /// 当前页数据列表
        /// </summary>
        public IList<T> Items { get; set; }

        /// <summary>
        /// 当前页数量
        /// </summary>
        public int CurrentPageSize
        {
            get { return this.Items.Count; }
        }


        /// <summary>
        /// 数据总条数
        /// </summary>
        public Int64 TotalCount { get; set; }

        public int TotalPageCount
        {
            get
            {
                // Rounds up: TotalCount 25 with PageSize 10 gives 3, and TotalCount 0 gives 0.
                // PageSize must be above zero for a meaningful count.
                int num = (int)System.Math.Ceiling(TotalCount / (double)PageSize);
                return num;
            }
        } 

    }

    public class PagedListExtend<T> : PagedList<T>
    {
        public object Attach { get; set; }
    }
}
