/*
 * Holds a keyword text box and a date filter and turns user actions into two events. Pressing
 * Return in the text box, or changing the date selection, raises Search with the trimmed keyword
 * and the current date range. The query button raises NotifyQuery with no arguments, so its
 * handlers must read Keyword and Info themselves. Reset clears the text, resets the button style
 * and resets the date filter.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using VeldaRel.Component.Control;

namespace VeldaRel.Views.Student.MyClass
{
    /// <summary>
    /// 日期筛选条件</summary>
    public class DateFilterInfo
    {
        /// <summary>
        /// 初始化</summary>
        /// <param name="startDate">起始日期</param>
        /// <param name="endDate">结束日期</param>
        public DateFilterInfo(DateTime? startDate, DateTime? endDate)
        {
            // Either bound may be null, and nothing checks that the start comes before the end.
            StartDate = startDate;
            EndDate = endDate;
        }


        /// <summary>
        /// 起始日期</summary>
        public DateTime? StartDate { get; set; }

        /// <summary>
        /// 结束日期</summary>
        public DateTime? EndDate { get; set; }
    }

    public partial class FilterControl : UserControl
    {
        public FilterControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 关键字
        /// </summary>
        public string Keyword
        {
            // Trimmed so surrounding spaces don't count; a text of only spaces gives an empty
            // keyword.
            get { return KeywordTextBox.Text.Trim(); }
        }

        /// <summary>
        /// 筛选条件
        /// </summary>
        public DateFilterInfo Info
        {
            get { return DateFilter.Info; }
        }

        /// <summary>
        /// 搜索关键字发生变化
        /// </summary>            
        /// <param name="sender">事件发起者</param>
        /// <param name="e">事件数据</param>
        private void KeyBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Only Return triggers a search; other keys just edit the text without raising Search.
            if (e.Key == Key.Return)
            {
                OnSearch(KeywordTextBox.Text.Trim(), DateFilter.Info);
            }
        }

        /// <summary>
        /// 查询按钮事件
        /// </summary>
        /// <param name="sender">事件发起者</param>
        /// <param name="e">事件数据</param>
        private void OnQuery(object sender, RoutedEventArgs e)
        {
            // Carries no keyword or dates; subscribers pull them from Keyword and Info.
            OnNotifyQuery();
        }

        /// <summary>
        /// 日期选择后搜索
        /// </summary>
        private void DateFilter_OnDateSelectionChanged()
        {
            OnSearch(KeywordTextBox.Text.Trim(), DateFilter.Info);
        }

        /// <summary>
        /// 搜索
        /// </summary>      
        public event SearchEventHandle Search;

        protected virtual void OnSearch(string keyword, DateFilterInfo info)
        {
            // With no subscriber the search request is dropped without any effect.
            if (Search != null)
                Search(keyword, info);
        }

        /// <summary>
        /// 通知查询事件
        /// </summary>      
        public event NotifyQueryEventHandle NotifyQuery;

        protected virtual void OnNotifyQuery()
        {
            if (NotifyQuery != null)
                NotifyQuery();
        }

        /// <summary>
        /// 设置搜索按钮样式
        /// </summary>
        /// <param name="same">模糊查询不做更改/筛选查询需要改变按钮的背景色</param>  
        public void SetQueryStyle(bool same)
        {
            SwitchQueryButtonStyle.SwitchStyle(QueryButton, same);
        }

        /// <summary>
        /// 重置刷选条件
        /// </summary>   
        public void Reset()
        {
            KeywordTextBox.Text = string.Empty;
            // Passes true, the same flag SetQueryStyle(true) uses, so after a reset the button
            // looks as it does for a keyword-only query.
            SwitchQueryButtonStyle.SwitchStyle(QueryButton, true);
            DateFilter.Reset();
        }
    }
}
