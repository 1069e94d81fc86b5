/*
 * A popup menu for choosing which kind of stem content to add. Each button records its AddStemType
 * in _type and hides the popup. The popup's Closed handler then raises NotifyAddType with that
 * choice, so closing without a pick raises nothing because _type stays None.
 */
using VeldaRel.Component.Control;
using System;
using System.Windows;

namespace VeldaRel.Views.Teacher.MyCourse.Question
{
    public delegate void NotifyAddTypeEventHandle(AddStemType type);

    /// <summary>
    /// AddStemPop.xaml 的交互逻辑
    /// </summary>
    public partial class AddStemPop : PopUserControl
    {
        /// <summary>
        /// Holds the pending choice between a button click and the popup closing; None means no
        /// choice was made, so a plain dismissal notifies no one.
        /// </summary>
        private AddStemType _type = AddStemType.None;
        public event NotifyAddTypeEventHandle NotifyAddType;

        public AddStemPop()
        {
            InitializeComponent();
            ContentPopup().Closed += AddStemPop_Closed;
        }
        ~AddStemPop()
        {
            ContentPopup().Closed -= AddStemPop_Closed;
        }

        private void OnText(object sender, RoutedEventArgs e)
        {
            _type = AddStemType.Text;
            // The event is not raised here; it is raised from the Closed handler once the popup
            // has closed.
            Hide();
        }

        private void OnPicture(object sender, RoutedEventArgs e)
        {
            _type = AddStemType.Picture;
            Hide();
        }

        private void OnPhoto(object sender, RoutedEventArgs e)
        {
            _type = AddStemType.Photo;
            Hide();
        }

        private void OnScreenCapture(object sender, RoutedEventArgs e)
        {
            _type = AddStemType.ScreenCapture;
            Hide(); 
        }

        private void OnScreenCapture2(object sender, RoutedEventArgs e)
        {
            _type = AddStemType.ScreenCapture2;
            Hide();
        }

        private void OnWhiteboard(object sender, RoutedEventArgs e)
        {
            _type = AddStemType.Whiteboard;
            Hide();
        }

        private void AddStemPop_Closed(object sender, EventArgs e)
        {
            if (_type == AddStemType.None) return;
            OnNotifyAddType(_type);
            // Resetting to None means a later close with no new pick raises nothing, and the same
            // choice is never sent twice.
            _type = AddStemType.None;
        }
        protected virtual void OnNotifyAddType(AddStemType type)
        {
            // Copying the delegate to a local before the null check keeps a handler removed in
            // between from causing a null invocation.
            var handle = NotifyAddType;
            if (handle != null) handle(type);
        }
    }
}
