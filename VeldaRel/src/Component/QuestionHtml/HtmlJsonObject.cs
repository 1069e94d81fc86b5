/*
 * Plain data shapes for messages exchanged with the question page, grouped as reply envelope and
 * answer data, layer commands, pen settings, file resources and question visibility. Only
 * HtmlAnswerData holds logic: IsAnswered and IsMark walk its Items and stop at the first item that
 * qualifies, reading Objective, remark names and IsEmpty flags. The other types are property bags
 * with no defaults of their own, so an unset bool reads false and an unset string or array reads
 * null.
 */
using System;
using System.Collections.Generic;

namespace VeldaRel.Component.QuestionHtml
{
    // ---- response
    public class HtmlResult<T>
    {
        /// <summary>
        /// Reply envelope; Data is typed by the caller and is only meaningful when Success is true.
        /// </summary>
        public bool Success { get; set; }

        public string Message { get; set; }

        /// <summary>
        /// Left at default(T) when nothing sets it, such as null for a reference type or zero for
        /// int.
        /// </summary>
        public T Data { get; set; }
    }

    public class HtmlAnswer
    {
        public int Objective;

        public string Content;
    }

    public class HtmlEnableParam
    {
        public bool Enable { get; set; }
    }

    public class HtmlVisibleParam
    {
        public bool Visible { get; set; }
    }

    public class HtmlSaveAnswerParam
    {
        public string[] Ids { get; set; }

        public bool SaveAs { get; set; }
    }

    public class HtmlAnswerData
    {
        public string Id { get; set; }

        public string UserData { get; set; }

        public HtmlAnswerItem[] Items { get; set; }

        /// <summary>
        /// True when any item has Objective above zero or a non-empty remark whose Name contains
        /// "Answer". Items must not be null; an empty array gives false.
        /// </summary>
        public bool IsAnswered()
        {
            var isAnswered = false;

            // Example: items [{Objective 0, Remarks [{Name "PenMark", IsEmpty false}]}, {Objective
            // 2}]. The first item is passed over because "PenMark" lacks "Answer", and the second
            // returns true through its Objective.
            foreach (var item in this.Items)
            {
                if (item.Objective > 0)
                {
                    isAnswered = true;
                    break;
                }

                // Items without remarks can still count as answered through Objective above.
                if (item.Remarks == null || item.Remarks.Length < 1)
                    continue;
                // Contains is case-sensitive, and every remark Name must be non-null.
                if (Array.Exists(item.Remarks, t2 => t2.Name.Contains("Answer") && !t2.IsEmpty))
                {
                    isAnswered = true;
                    break;
                }
            }
            return isAnswered;
        }

        /// <summary>
        /// Same scan as IsAnswered but for remarks whose Name contains "Mark"; Objective plays no
        /// part. Items must not be null.
        /// </summary>
        public bool IsMark()
        {
            var isMark = false;
            foreach (var item in this.Items)
            {
                if (item.Remarks == null || item.Remarks.Length < 1)
                    continue;
                // A non-empty remark named "AnswerMark" satisfies both this scan and the one in
                // IsAnswered, since each checks only for its own substring.
                if (Array.Exists(item.Remarks, t2 => t2.Name.Contains("Mark") && !t2.IsEmpty))
                {
                    isMark = true;
                    break;
                }
            }
            return isMark;
        }
    }

    public class HtmlAnswerItem
    {
        public int No { get; set; }

        /// <summary>
        /// May be null or empty; both scans then move on to the next item.
        /// </summary>
        public HtmlRemarkItem[] Remarks { get; set; }

        public HtmlListenItem[] Listen { get; set; }

        /// <summary>
        /// IsAnswered counts any value above zero; zero and negative values leave the item to be
        /// judged by its remarks alone.
        /// </summary>
        public int Objective { get; set; }

        public string State { get; set; }
    }

    public class HtmlListenItem
    {
        public string Answer { get; set; }

        public string State { get; set; }
    }

    public class HtmlRemarkItem
    {
        public string Name { get; set; }

        public HtmlFileItem[] Files { get; set; }

        public object Handwriting { get; set; }

        public object[] Texts { get; set; }

        public HtmlRemarkProperty Property { get; set; }

        /// <summary>
        /// While this is true, a remark whose Name matches still counts toward neither IsAnswered
        /// nor IsMark.
        /// </summary>
        public bool IsEmpty { get; set; }
    }

    public class HtmlRemarkProperty
    {
        public int Width { get; set; }

        public int Height { get; set; }
    }

    public class HtmlFileItem
    {
        public string Id { get; set; }

        public string Path { get; set; }

        public string Type { get; set; }

        public object Data { get; set; }
    }

    // ---- 0.0 layer
    public class HtmlLayerParam
    {
        public string Name { get; set; }
    }

    public class HtmlAppendLayerParam
    {
        public string Name { get; set; }

        public List<int> NoList { get; set; }
    }

    public class HtmlVisibleLayerParam
    {
        public string Name { get; set; }

        public bool Visible { get; set; }
    }

    public class HtmlClearLayerParam
    {
        public string Name { get; set; }

        public string[] Ids { get; set; }
    }

    public class HtmlEnableLayerParam
    {
        public string Name { get; set; }

        public bool Enable { get; set; }
    }

    // ---- 0.1 doodle
    public class HtmlPenColor
    {
        public int Color { get; set; }
    }

    public class HtmlPenWidth
    {
        public int Width { get; set; }
    }

    /// <summary>
    /// HtmlPenMode and HtmlMode share the same single string Mode property, while HtmlHandleMode
    /// reuses the name Mode for a bool.
    /// </summary>
    public class HtmlPenMode
    {
        public string Mode { get; set; }
    }

    public class HtmlMode
    {
        public string Mode { get; set; }
    }

    public class HtmlHandleMode
    {
        public Boolean Mode { get; set; }
    }

    // ---- 0.2 file resource
    public class HtmlFileResource
    {
        public string Path { get; set; }

        public string Type { get; set; }

        public string LayerName { get; set; }
    }

    // -- 1
    public class HtmlQuestionVisibleParam
    {
        public bool Select { get; set; }

        public bool Explain { get; set; }

        public bool Answer { get; set; }

        public bool Title { get; set; }

        public bool StudentAnswer { get; set; }// 学生答案
    }

    public class HtmlScrollPageParam
    {
        public bool FanyebtnLeft { get; set; }

        public bool FanyebtnRight { get; set; }
    }

    /// <summary>
    /// Each of the three visibility types below carries a subset of the flags in
    /// HtmlQuestionVisibleParam: Title alone, Explain with Answer, or StudentAnswer alone.
    /// </summary>
    public class HtmlTitleVisibilityParam
    {
        public  bool Title{ set; get; }  
    }

    public class HtmlAnswerVisibilityParam
    {
        public  bool Explain{ set; get; }

        public bool Answer { get; set; }
    }

    public class HtmlStudentAnswerVisibilityParam
    {
        public  bool StudentAnswer{ set; get; }  
    }

   



}
