using VeldaRel.Business.Enum;

namespace VeldaRel.Bridger
{
    /// <summary>
    /// One sub-question of a question: its number, type and, for objective types, the answer.
    /// </summary>
    public struct DradarelSubQuestionInfo
    {
        public string guid;
        public int no;
        public int objective_answer;
        public QuestionType type;
        public string listen_answer;
    }
}
