using Newtonsoft.Json;
using VeldaRel.Component.QuestionHtml;
using Xunit;

namespace VeldaRel.Tests
{
    /// <summary>
    /// The answer data the question page hands back from saveAnswer.
    /// </summary>
    public class ComponentTests
    {
        [Fact]
        public void HtmlAnswerData_CountsOnlyFilledAnswerRemarksAsAnswered()
        {
            var data = JsonConvert.DeserializeObject<HtmlAnswerData>(
                "{\"Id\":\"q1\",\"Items\":[{\"No\":1,\"Objective\":0,\"Remarks\":[" +
                "{\"Name\":\"Answer0\",\"IsEmpty\":true},{\"Name\":\"Mark0\",\"IsEmpty\":false}]}]}");

            // An empty Answer0 remark does not count as an answer, while a filled Mark0 makes the
            // data marked.
            Assert.False(data.IsAnswered());
            Assert.True(data.IsMark());

            // A non-zero Objective alone is enough to count as answered.
            data.Items[0].Objective = 2;
            Assert.True(data.IsAnswered());
        }
    }
}
