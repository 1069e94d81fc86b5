using System;

namespace VeldaRel.Bridger.Common
{
    /// <summary>
    /// Content of a question: title, options, answer and explain, each as text, image or both.
    /// </summary>
    public struct DradarelQuestionInfo
    {
        public string guid;
        public string create_time;
        public int type;
        public int answer;
        public int option_type;
        public int option_count;
        public string option_content;
        public int title_type;
        public string title_content;
        public IntPtr titleImage;
        public string title_image_file_name;
        public int answer_type;
        public string answer_content;
        public IntPtr answer_image;
        public string answer_image_file_name;
        public int explain_type;
        public string explain_content;
        public IntPtr explain_image;
        public string explain_image_file_name;
    }
}
