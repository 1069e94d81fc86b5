/*
 * A callback that passes a QuestionDetailViewModel to its handler.
 */
using VeldaRel.ViewModel.Question;

namespace VeldaRel.Views.Teacher.MyCourse.Question
{
    public delegate void ChangedEventHandle(QuestionDetailViewModel model);
}
