using System.Collections.Generic;
using Newtonsoft.Json;
using VeldaRel.Component.QuestionHtml;

namespace VeldaRel.ViewModel.Answer
{
    /// <summary>
    /// 题目页面保存答案后返回的结果：Data 为答案列表的 JSON，AnswerData 为其中第一项
    /// </summary>
    public class HtmlAnswerResult
    {
        public HtmlAnswerResult(string json)
        {
            // On blank input Suc stays false and Data stays null.
            if (string.IsNullOrWhiteSpace(json)) return;
            // Malformed JSON throws from JsonConvert instead of leaving Suc false.
            var result = JsonConvert.DeserializeObject<HtmlResult<object>>(json);
            if (result == null || !result.Success || result.Data == null) return;
            // Data is set as soon as the result succeeds, even when the later checks leave Suc
            // false.
            Data = JsonConvert.SerializeObject(result.Data);
            var list = JsonConvert.DeserializeObject<IList<HtmlAnswerData>>(Data);
            // Only the first answer is used, and it must have at least one item.
            if (list == null || list.Count <= 0 || list[0].Items == null || list[0].Items.Length == 0) return;
            AnswerData = list[0];
            Suc = true;
        }

        public bool Suc { get; private set; }

        public string Data { get; private set; }

        public HtmlAnswerData AnswerData { get; private set; }
    }
}
