using System;

namespace VeldaRel.Business.Model
{
    public class ClassStudentDetailModel
    {
        public DateTime CreateTime { get; set; }

        public string Days { get; set; }

        public DateTime ExpirationTime { get; set; }

        public int GradeId { get; set; }

        public string GradeName { get; set; }

        public int HeadCount { get; set; }

        public string Name { get; set; }

        public int PaymentType { get; set; }

        public bool YesOrNo { get; set; }
    }
}
