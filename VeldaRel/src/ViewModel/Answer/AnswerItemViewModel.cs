using System.Windows.Media.Imaging;
using VeldaRel.Bridger;
using VeldaRel.Business.Enum;
using VeldaRel.Common.BitmapConvert;
using VeldaRel.ViewModel.Other;
using VeldaRel.ViewModel.Question;

namespace VeldaRel.ViewModel.Answer
{
    /// <summary>
    /// 学生对一道题的作答：答案保存在答题包中
    /// </summary>
    public class AnswerItemViewModel : QuestionDetailViewModel
    {
        public DradarelAnswerPackage AnswerPackage { get; set; }

        public bool CanAnswer { get; set; }

        public int QuestionId { get; set; }

        public QuestionType QuestionType { get; set; }

        public int BigQuestionNo { get; set; }

        /// <summary>
        /// 0 表示大题本身
        /// </summary>
        public int SmallQuestionNo { get; set; }

        /// <summary>
        /// 客观题答案，0 为未作答
        /// </summary>
        public int Answer { get; set; }

        public AnswerResult AnswerResult { get; set; }

        /// <summary>
        /// 已提交（或老师批注后）的答题包
        /// </summary>
        public string AnswerFileGuid { get; set; }

        public string AnswerFileUrl { get; set; }

        public int AnswerFileVersion { get; set; }

        public DradarelQuestion DradarelQuestion { get; private set; }

        public void SetQuestionInfo(DradarelQuestion question)
        {
            // Kept here before the base call, so DradarelQuestion is set even though the base
            // receives only the question and false.
            DradarelQuestion = question;
            SetQuestionInfo(question, false);
        }

        public void SetAnswerPackage(DradarelAnswerPackage package)
        {
            AnswerPackage = package;
        }

        public void SetJsonAnswer(string json)
        {
            // Passes a null guid, which is used only if no package exists yet.
            SetJsonAnswer(json, null);
        }

        /// <summary>
        /// 保存页面给出的答案；答题包不存在时以 guid 新建
        /// </summary>
        public void SetJsonAnswer(string json, string guid)
        {
            // guid is ignored once a package exists. Saved after every SetJson so each answer is
            // written immediately.
            var package = GetOrCreateAnswerPackage(guid);
            package.SetJson(json);
            package.Save();
        }

        public bool CanSubmit()
        {
            // True as soon as a package exists, whatever JSON it holds.
            return AnswerPackage != null;
        }

        public string AddImageResource(BitmapImage image, string guid)
        {
            // The converter is disposed after its image has been added to the package.
            using (var converter = new BitmapImageToDradarelImageConverter(image))
            {
                return GetOrCreateAnswerPackage(guid).AddImageResource(converter.Image);
            }
        }

        public string AddResource(string file, string guid)
        {
            return GetOrCreateAnswerPackage(guid).AddResource(file);
        }

        private DradarelAnswerPackage GetOrCreateAnswerPackage(string guid)
        {
            // Created and appended to the manager only once. Later calls reuse this package
            // whatever guid they pass.
            if (AnswerPackage == null)
            {
                AnswerPackage = App.AnswerPackageManager().CreateItem(guid);
                App.AnswerPackageManager().Append(AnswerPackage);
            }
            return AnswerPackage;
        }

        /// <summary>
        /// Drops the package reference without removing it from the manager. Answer, numbers and
        /// file fields keep their values.
        /// </summary>
        public new void Reset()
        {
            base.Reset();
            AnswerPackage = null;
            CanAnswer = false;
            DradarelQuestion = null;
        }
    }
}
