/*
 * Overlay that shows a waiting indicator, a retry button or nothing according to its State, over a
 * WaitingBackground brush. A change of State runs SetLayoutState. The retry handler sets State
 * back to Loading before raising TryLoad, so a listener can start the load again while the waiting
 * indicator shows.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using VeldaRel.Business.Enum;

namespace VeldaRel.Component.Waiting
{
    public partial class LoadingWaiting
    {
        public LoadingWaiting()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Registered under the name "WaitingBackground". The default is one black brush at alpha 160 of
        /// 255, shared by every instance that doesn't set its own.
        /// </summary>
        public static readonly DependencyProperty WaitingBackgroundProperty =
            DependencyProperty.Register("WaitingBackground",
                typeof(Brush),
                typeof(LoadingWaiting),
                new PropertyMetadata((new SolidColorBrush
                {
                    Color = new Color { R = 0, G = 0, B = 0, A = 160 }
                })));

        public Brush WaitingBackground
        {
            get { return (Brush)GetValue(WaitingBackgroundProperty); }
            set { SetValue(WaitingBackgroundProperty, value); }
        }

        /// <summary>
        /// Registered as attached with a default of Loading, and the change callback acts only when
        /// the target is a LoadingWaiting. The callback runs only on a change, so until State first
        /// changes, the element visibilities are as the markup sets them.
        /// </summary>
        public static readonly DependencyProperty StateProperty =
            DependencyProperty.RegisterAttached("State", typeof(LoadState), typeof(LoadingWaiting),
                new PropertyMetadata(LoadState.Loading, OnStateChanged));

        private static void OnStateChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            if (sender != null && sender is LoadingWaiting)
            {
                LoadingWaiting view = (LoadingWaiting)sender;
                view.SetLayoutState((LoadState)args.NewValue);
            }
        }

        public LoadState State
        {
            get { return (LoadState)GetValue(StateProperty); }
            set { SetValue(StateProperty, value); }
        }

        /// <summary>
        /// State goes back to Loading as a current value, so a binding or local value on it stays in place.
        /// </summary>
        private void OnTryLoad(object sender, RoutedEventArgs e)
        {
            SetCurrentValue(StateProperty, LoadState.Loading);
            OnTryLoad();
        }

        public event TryLoadEventHandle TryLoad;

        /// <summary>
        /// The handler is copied to a local before the null check, so a handler removed
        /// concurrently can't leave a null to call.
        /// </summary>
        protected virtual void OnTryLoad()
        {
            TryLoadEventHandle handler = TryLoad; if (handler != null) handler();
        }

        /// <summary>
        /// Loading shows the waiting border, Repeat shows the retry button, and Complete collapses
        /// the whole control; any other value changes nothing.
        /// </summary>
        private void SetLayoutState(LoadState state)
        {
            switch (state)
            {
                case LoadState.Loading:
                    Visibility = Visibility.Visible;
                    LoadButton.Visibility = Visibility.Collapsed;
                    WaitingBorder.Visibility = Visibility.Visible;
                    break;
                case LoadState.Repeat:
                    Visibility = Visibility.Visible;
                    LoadButton.Visibility = Visibility.Visible;
                    WaitingBorder.Visibility = Visibility.Collapsed;
                    break;
                case LoadState.Complete:
                    Visibility = Visibility.Collapsed;
                    LoadButton.Visibility = Visibility.Collapsed;
                    WaitingBorder.Visibility = Visibility.Collapsed;
                    break;
            }
        }
    }
}
