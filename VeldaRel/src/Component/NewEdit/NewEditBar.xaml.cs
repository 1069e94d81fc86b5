/*
 * Implements an edit toolbar with Edit, New, Complete and Delete buttons that switches between
 * PreEdit and Editing states. Each button click raises a matching parameterless event. Edit moves
 * State to Editing and Finish returns it to PreEdit, and both reset WillDeleteCount to 0. Static
 * dependency-property callbacks forward each new value to the instance, driving button visibility,
 * enablement, alignment and the EditStateChanged event. If the bar becomes hidden while editing,
 * it finishes editing as if Complete had been clicked.
 */
using System.Windows;
using VeldaRel.Business.Enum;

namespace VeldaRel.Component.NewEdit
{
    /// <summary>
    /// NewEditBar.xaml 的交互逻辑
    /// </summary>
    public partial class NewEditBar
    {
        #region 事件
        public event EditEventHandle Edit;
        protected virtual void OnEdit()
        {
            if (Edit != null)
                Edit();
        }

        public event NewEventHandle New;
        protected virtual void OnNew()
        {
            if (New != null)
                New();
        }

        public event FinishEevntHandle Finish;
        protected virtual void OnFinish()
        {
            if (Finish != null)
                Finish();
        }

        public event DeleteEventHandle Delete;
        protected virtual void OnDelete()
        {
            if (Delete != null)
                Delete();
        }

        #endregion

        #region 属性

        #region 依赖属性

        /// <summary>
        /// Default Visible; the callback copies each new value straight onto NewButton.
        /// </summary>
        public static readonly DependencyProperty NewButtonVisibilityProperty =
            DependencyProperty.Register("NewButtonVisibility", typeof(Visibility), typeof(NewEditBar), new PropertyMetadata(Visibility.Visible, OnNewButtonVisibilityChanged));

        public Visibility NewButtonVisibility
        {
            get { return (Visibility)GetValue(NewButtonVisibilityProperty); }
            set { SetValue(NewButtonVisibilityProperty, value); }
        }

        private static void OnNewButtonVisibilityChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            if (sender != null && sender is NewEditBar)
            {
                NewEditBar bar = (NewEditBar)sender;
                bar.NewButton.Visibility = (Visibility)args.NewValue;
            }
        }


        /// <summary>
        /// Registered under the name "Order" with default false. WPF does not run the change
        /// callback for the default value or for assigning the same value, so button alignment
        /// comes from the XAML until Order actually changes.
        /// </summary>
        public static readonly DependencyProperty OrderVisibilityProperty =
            DependencyProperty.Register("Order", typeof(bool), typeof(NewEditBar), new PropertyMetadata(false, OnOrderChanged));

        public bool Order // 按钮左右充满与右右充满
        {
            get { return (bool)GetValue(OrderVisibilityProperty); }
            set { SetValue(OrderVisibilityProperty, value); }
        }

        private static void OnOrderChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            if (sender != null && sender is NewEditBar)
            {
                NewEditBar bar = (NewEditBar)sender;
                bar.ChangedButtonOrder((bool)args.NewValue);
            }
        }
        /// <summary>
        /// false puts Edit and Complete on the left and New and Delete on the right; true swaps the
        /// two pairs.
        /// </summary>
        private void ChangedButtonOrder(bool order)
        {
            if (order == false)
            {
                EditButton.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                CompleteButton.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                
                NewButton.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                DeleteButton.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
            }
            else
            {
                EditButton.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                CompleteButton.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;

                NewButton.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                DeleteButton.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            }
        }

        /// <summary>
        /// EditButton.IsEnabled follows this value on each change; as with Order, the default false
        /// is not pushed to the button by the callback.
        /// </summary>
        public static readonly DependencyProperty CanEditProperty =
            DependencyProperty.Register("CanEdit", typeof(bool), typeof(NewEditBar), new PropertyMetadata(false, OnCanEditChanged));

        public bool CanEdit
        {
            get { return (bool)GetValue(CanEditProperty); }
            set { SetValue(CanEditProperty, value); }
        }

        private static void OnCanEditChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            if (sender != null && sender is NewEditBar)
            {
                NewEditBar bar = (NewEditBar)sender;
                bar.EditButton.IsEnabled = (bool)args.NewValue;
            }
        }


        /// <summary>
        /// Count of items marked for deletion; it has no callback and is reset to 0 on entering and
        /// on leaving edit mode.
        /// </summary>
        public static readonly DependencyProperty WillDeleteCountProperty = DependencyProperty.Register(
            "WillDeleteCount", typeof (int), typeof (NewEditBar), new PropertyMetadata(default(int)));

        public int WillDeleteCount
        {
            get { return (int) GetValue(WillDeleteCountProperty); }
            set { SetValue(WillDeleteCountProperty, value); }
        }

        /// <summary>
        /// Default PreEdit; every change raises EditStateChanged with the new state.
        /// </summary>
        public static readonly DependencyProperty StateProperty = DependencyProperty.Register(
            "State", typeof (ToolbarState), typeof (NewEditBar), new PropertyMetadata(ToolbarState.PreEdit, OnEditStateChanged));

        public ToolbarState State
        {
            get { return (ToolbarState) GetValue(StateProperty); }
            set { SetValue(StateProperty, value); }
        }

        private static void OnEditStateChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            if (sender != null && sender is NewEditBar)
            {
                NewEditBar bar = (NewEditBar) sender;
                bar.OnEditStateChanged((ToolbarState) args.NewValue);
            }
        }

        #endregion
        #endregion



        public NewEditBar()
        {
            InitializeComponent();
        }

        /// <summary>
        /// State is set before Edit fires, so EditStateChanged(Editing) is raised first and Edit
        /// handlers already see Editing.
        /// </summary>
        private void OnEdit(object sender, RoutedEventArgs e)
        {
            State = ToolbarState.Editing;
            WillDeleteCount = 0;
            OnEdit();
        }

        private void OnNew(object sender, RoutedEventArgs e)
        {
            OnNew();
        }

        private void OnFinish(object sender, RoutedEventArgs e)
        {
            // Finish handlers run while State is still Editing; only afterwards does the bar
            // return to PreEdit and raise EditStateChanged.
            OnFinish();
            State = ToolbarState.PreEdit;
            WillDeleteCount = 0;
        }

        private void OnDelete(object sender, RoutedEventArgs e)
        {
            OnDelete();
        }

        public event EditStateChangedEventHandle EditStateChanged;
        protected virtual void OnEditStateChanged(ToolbarState state)
        {
            if (EditStateChanged != null)
            {
                EditStateChanged(state);
            }
        }

        /// <summary>
        /// Ends editing when the bar is hidden. Becoming visible, or already being in PreEdit, does
        /// nothing; otherwise it runs the same steps as a Complete click.
        /// </summary>
        private void NewEditBar_OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
                return;
            if (State == ToolbarState.PreEdit)
                return;

            OnFinish();
            State = ToolbarState.PreEdit;
            WillDeleteCount = 0;

        }

        /// <summary>
        /// 重置编辑工具栏
        /// </summary>
        public void Reset()
        {
            // Unlike a Complete click this does not raise Finish; EditStateChanged fires only if
            // State was Editing.
            State = ToolbarState.PreEdit;
            WillDeleteCount = 0;
        }
    }
}
