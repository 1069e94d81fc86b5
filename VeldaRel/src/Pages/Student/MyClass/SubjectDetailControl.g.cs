#pragma warning disable 1591

namespace VeldaRel.Pages.Student.MyClass {
    
    
    /// <summary>
    /// SubjectDetailControl
    /// </summary>
    public partial class SubjectDetailControl : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector {
        
        #line 173 "..\..\..\..\..\FlipCourse\Pages\Student\MyClass\SubjectDetailControl.xaml"
        internal System.Windows.Controls.TextBlock TitleTextBlock;
        
        #line default
        #line hidden
        
        #line 196 "..\..\..\..\..\FlipCourse\Pages\Student\MyClass\SubjectDetailControl.xaml"
        internal System.Windows.Controls.Grid LeftDataGrid;
        
        #line default
        #line hidden
        
        #line 201 "..\..\..\..\..\FlipCourse\Pages\Student\MyClass\SubjectDetailControl.xaml"
        internal VeldaRel.Control.KeyboardTextBox KeywordTextBox;
        
        #line default
        #line hidden
        
        #line 218 "..\..\..\..\..\FlipCourse\Pages\Student\MyClass\SubjectDetailControl.xaml"
        internal VeldaRel.DateFilter.DateFilter DateFilter;
        
        #line default
        #line hidden
        
        #line 220 "..\..\..\..\..\FlipCourse\Pages\Student\MyClass\SubjectDetailControl.xaml"
        internal VeldaRel.IncrementalViewer.IncrementalViewer IncrementalViewer;
        
        #line default
        #line hidden
        
        #line 221 "..\..\..\..\..\FlipCourse\Pages\Student\MyClass\SubjectDetailControl.xaml"
        internal VeldaRel.Waiting.LoadingWaiting CourseListLoadWaiting;
        
        #line default
        #line hidden
        
        #line 233 "..\..\..\..\..\FlipCourse\Pages\Student\MyClass\SubjectDetailControl.xaml"
        internal VeldaRel.Waiting.LoadingWaiting LeftDataLoadWaiting;
        
        #line default
        #line hidden
        
        #line 260 "..\..\..\..\..\FlipCourse\Pages\Student\MyClass\SubjectDetailControl.xaml"
        internal System.Windows.Controls.Grid DetailGrid;
        
        #line default
        #line hidden
        
        #line 277 "..\..\..\..\..\FlipCourse\Pages\Student\MyClass\SubjectDetailControl.xaml"
        internal System.Windows.Controls.Grid CourseDetailGrid;
        
        #line default
        #line hidden
        
        #line 388 "..\..\..\..\..\FlipCourse\Pages\Student\MyClass\SubjectDetailControl.xaml"
        internal VeldaRel.Control.ClickListBox QuestionListBox;
        
        #line default
        #line hidden
        
        #line 401 "..\..\..\..\..\FlipCourse\Pages\Student\MyClass\SubjectDetailControl.xaml"
        internal VeldaRel.Waiting.LoadingWaiting QuestionListLoadWaiting;
        
        #line default
        #line hidden
        
        #line 413 "..\..\..\..\..\FlipCourse\Pages\Student\MyClass\SubjectDetailControl.xaml"
        internal VeldaRel.Waiting.LoadingWaiting CourseDetailLoadWaiting;
        
        #line default
        #line hidden
        
        #line 415 "..\..\..\..\..\FlipCourse\Pages\Student\MyClass\SubjectDetailControl.xaml"
        internal VeldaRel.Pages.Teacher.MyCourse.RelatedContentControl relevantInfoControl;
        
        #line default
        #line hidden
        
        private bool _contentLoaded;
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/VeldaRel;component/pages/student/myclass/subjectdetailcontrol.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\..\..\FlipCourse\Pages\Student\MyClass\SubjectDetailControl.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        internal System.Delegate _CreateDelegate(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 3:
            
            #line 163 "..\..\..\..\..\FlipCourse\Pages\Student\MyClass\SubjectDetailControl.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.OnGoBack);
            
            #line default
            #line hidden
            break;
            case 4:
            this.TitleTextBlock = ((System.Windows.Controls.TextBlock)(target));
            break;
            case 5:
            this.LeftDataGrid = ((System.Windows.Controls.Grid)(target));
            break;
            case 6:
            this.KeywordTextBox = ((VeldaRel.Control.KeyboardTextBox)(target));
            break;
            case 7:
            
            #line 206 "..\..\..\..\..\FlipCourse\Pages\Student\MyClass\SubjectDetailControl.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.OnQuery);
            
            #line default
            #line hidden
            break;
            case 8:
            this.DateFilter = ((VeldaRel.DateFilter.DateFilter)(target));
            break;
            case 9:
            this.IncrementalViewer = ((VeldaRel.IncrementalViewer.IncrementalViewer)(target));
            break;
            case 10:
            this.CourseListLoadWaiting = ((VeldaRel.Waiting.LoadingWaiting)(target));
            break;
            case 11:
            this.LeftDataLoadWaiting = ((VeldaRel.Waiting.LoadingWaiting)(target));
            break;
            case 12:
            this.DetailGrid = ((System.Windows.Controls.Grid)(target));
            break;
            case 13:
            this.CourseDetailGrid = ((System.Windows.Controls.Grid)(target));
            break;
            case 14:
            
            #line 360 "..\..\..\..\..\FlipCourse\Pages\Student\MyClass\SubjectDetailControl.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.Detail_OnPlayCourse);
            
            #line default
            #line hidden
            break;
            case 15:
            
            #line 372 "..\..\..\..\..\FlipCourse\Pages\Student\MyClass\SubjectDetailControl.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.OnMarkRating);
            
            #line default
            #line hidden
            break;
            case 16:
            
            #line 380 "..\..\..\..\..\FlipCourse\Pages\Student\MyClass\SubjectDetailControl.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.OnRelevantInfo);
            
            #line default
            #line hidden
            break;
            case 17:
            
            #line 384 "..\..\..\..\..\FlipCourse\Pages\Student\MyClass\SubjectDetailControl.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.OnAnswerQuestion);
            
            #line default
            #line hidden
            break;
            case 18:
            this.QuestionListBox = ((VeldaRel.Control.ClickListBox)(target));
            break;
            case 19:
            this.QuestionListLoadWaiting = ((VeldaRel.Waiting.LoadingWaiting)(target));
            break;
            case 20:
            this.CourseDetailLoadWaiting = ((VeldaRel.Waiting.LoadingWaiting)(target));
            break;
            case 21:
            this.relevantInfoControl = ((VeldaRel.Pages.Teacher.MyCourse.RelatedContentControl)(target));
            break;
            default:
            this._contentLoaded = true;
            break;
            }
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IStyleConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            
            #line 290 "..\..\..\..\..\FlipCourse\Pages\Student\MyClass\SubjectDetailControl.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.OnPlayCourse);
            
            #line default
            #line hidden
            
            #line 292 "..\..\..\..\..\FlipCourse\Pages\Student\MyClass\SubjectDetailControl.xaml"
            ((System.Windows.Controls.Button)(target)).StylusDown += new System.Windows.Input.StylusDownEventHandler(this.PlayButton_StylusDown);
            
            #line default
            #line hidden
            break;
            case 2:
            
            #line 305 "..\..\..\..\..\FlipCourse\Pages\Student\MyClass\SubjectDetailControl.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.OnDownloadCourse);
            
            #line default
            #line hidden
            
            #line 307 "..\..\..\..\..\FlipCourse\Pages\Student\MyClass\SubjectDetailControl.xaml"
            ((System.Windows.Controls.Button)(target)).StylusDown += new System.Windows.Input.StylusDownEventHandler(this.PlayButton_StylusDown);
            
            #line default
            #line hidden
            break;
            }
        }
    }
}

#pragma warning restore 1591
