using VeldaRel.Business.ViewModel;

namespace VeldaRel.Pages.Common
{
    /// <summary>
    /// Carries the changed question model.
    /// </summary>
    public delegate void ChangedEventHandle(QuestionDetailViewModel model);
}
