/*
 * A modal filter dialog for one class's courses. The static Show opens it with the caller's
 * current grade, subject, content type and a class id, then returns a ClassCourseQuery once the
 * window closes. The first time the window becomes visible, it requests the grade filter list for
 * the current account and class. When that list arrives, the dialog fills the grade list and
 * selects the earlier choices again, level by level. OK copies the selected items into the query,
 * and Cancel marks the query unsuccessful.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using VeldaRel.Business.Cmd;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using VeldaRel.Bridger.Course;
using VeldaRel.Common.Config;
using VeldaRel.Common.Other;
using VeldaRel.Log;

namespace VeldaRel.Views.Common.Query
{
    public partial class ClassCourseQueryWindow
    {
        /// <summary>
        /// Created by Show before the dialog opens, then filled by OnOk or flagged by OnCancel, and
        /// returned once ShowDialog ends.
        /// </summary>
        private ClassCourseQuery _query;
        /// <summary>
        /// Sent as ClassId in the filter request, so the lists reflect this class.
        /// </summary>
        private int _classId;
        /// <summary>
        /// The caller's earlier filter, selected again once the lists have loaded.
        /// </summary>
        private int _gradeId;
        private int _subjectId;
        private DradarelCourseContentType _type;
        /// <summary>
        /// Makes the first visibility start the load only once; after that, reloads come only
        /// through Waiting_OnTryLoad.
        /// </summary>
        private bool _inited;

        public ClassCourseQueryWindow()
        {
            InitializeComponent();
        }

        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void OnOk(object sender, RoutedEventArgs e)
        {
            // Each level is copied only when an item is selected, so an empty list leaves those
            // two query fields as the new object had them, yet Suc is still set to true.
            GradeFilterModel grade = (GradeFilterModel) GradeListBox.SelectedItem;
            if (grade != null)
            {
                _query.GradeId = grade.GradeId;
                _query.GradeName = grade.GradeName;
            }
            SubjectFilterModel subject = (SubjectFilterModel) SubjectListBox.SelectedItem;
            if (subject != null)
            {
                _query.SubjectId = subject.SubjectId;
                _query.SubjectName = subject.SubjectName;
            }
            CourseOrQuestionTypeFilterModel type = (CourseOrQuestionTypeFilterModel)TypeListBox.SelectedItem;
            if (type != null)
            {
                _query.DradarelType = type.TypeCode;
                _query.DradarelTypeName = type.TypeName;
            }
            _query.Suc = true;
            Close();
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            _query.Suc = false;
            Close();
        }

        /// <summary>
        /// ShowDialog blocks until the window closes. If the window closes some other way, such as
        /// on a lost connection, Suc keeps the value a new ClassCourseQuery starts with. Any
        /// exception is toasted and logged, and a query with Suc false is returned.
        /// </summary>
        public static ClassCourseQuery Show(Window owner, int gradeId, int subjectId, DradarelCourseContentType type, int classId)
        {
            try
            {
                ClassCourseQueryWindow window = new ClassCourseQueryWindow
                {
                    Owner = owner,
                    _classId = classId,
                    _gradeId = gradeId,
                    _subjectId = subjectId,
                    _type = type,
                    _query = new ClassCourseQuery()
                };
                window.ShowDialog();
                return window._query;
            }
            catch (Exception e)
            {
                Toaster.Toast(@"出现异常：" + e.Message);
                LogHelper.WriteException(e);
                return new ClassCourseQuery{Suc = false};
            }
        }

        private void PostNewGetFilterByTeacherMyClassCommand()
        {
            ListGrid.Visibility = Visibility.Hidden;
            Waiting.State = LoadState.Loading;
            CommandOfGetFilterByTeacherMyClass cmd = new CommandOfGetFilterByTeacherMyClass
            {
                UriParam = new ClassCourseFilterParams
                {
                    AccountId = UserConfigInfos.Instance().Id,
                    ClassId = _classId
                }
            };
            cmd.NotifyResult += GetFilterByTeacherMyClass_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        /// A failure with a lost connection closes the dialog, while any other failure sets the
        /// Repeat state so the user can retry. On success, cmd.Model is cast to a grade list.
        /// </summary>
        private void GetFilterByTeacherMyClass_NotifyResult(Command cmd)
        {
            if (cmd.LoadResult == LoadResult.Failed)
            {
                if (cmd.Disconnected)
                {
                    Close();
                }
                else
                {
                    Waiting.State = LoadState.Repeat;
                    Toaster.Toast(cmd.GetErrorMessage());
                }
            }
            else
            {
                Waiting.State = LoadState.Complete;
                ListGrid.Visibility = Visibility.Visible;
                IList<GradeFilterModel> model = (IList<GradeFilterModel>)cmd.Model;
                GradeListBox.ItemsSource = model;
                // Index 0 is the fallback: with _gradeId 7 and no grade 7 in the result, the first
                // grade stays selected. Setting the selection also runs
                // GradeListBox_OnSelectionChanged.
                GradeListBox.SelectedIndex = 0;

                // The caller's earlier choice is selected again at each level that still lists it.
                var grade = model.FirstOrDefault(t => t.GradeId == _gradeId);
                if (grade != null) GradeListBox.SelectedItem = grade;
                // The subject and type lists are searched only after the grade is chosen, so the
                // match is against whatever items they hold at that point.
                var subject = SubjectListBox.Items.OfType<SubjectFilterModel>().FirstOrDefault(t => t.SubjectId == _subjectId);
                if (subject != null) SubjectListBox.SelectedItem = subject;
                var type = TypeListBox.Items.OfType<CourseOrQuestionTypeFilterModel>().FirstOrDefault(t => t.TypeCode == (int)_type);
                if (type != null) TypeListBox.SelectedItem = type;
            }
        }

        private void ClassCourseQueryWindow_OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (_inited)
                return;
            if ((bool) e.NewValue)
            {
                _inited = true;
                PostNewGetFilterByTeacherMyClassCommand();
            }
        }

        private void Waiting_OnTryLoad()
        {
            PostNewGetFilterByTeacherMyClassCommand();
        }

        /// <summary>
        /// Stops a subject left over from the previous grade from staying selected, and the subject
        /// change this causes then resets the type.
        /// </summary>
        private void GradeListBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SubjectListBox.SelectedIndex = 0;
        }

        private void SubjectListBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TypeListBox.SelectedIndex = 0;
        }
    }
}
