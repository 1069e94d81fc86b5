using System;

namespace VeldaRel.Views
{
    /// <summary>
    /// 课件已发布到的班级；Date 是列表里显示的 yyyy-MM-dd 文本。
    /// </summary>
    public class PublishClassInfos
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string GradeName { get; set; }

        public string SchoolStageName { get; set; }

        public string SchoolName { get; set; }

        public DateTime CreateTime { get; set; }

        /// <summary>
        /// Set separately from CreateTime; nothing in this class keeps the two in step.
        /// </summary>
        public string Date { get; set; }
    }
}
