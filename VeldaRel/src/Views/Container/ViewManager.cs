using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using VeldaRel.Common.Helper;
using VeldaRel.Common.Other;

namespace VeldaRel.Views.Container
{
    public class ViewManager
    {
        private static ViewManager _instance;
        private Grid _containerGrid;        
        private FrameworkElement _containerElement;
        private FrameworkElement _oldFrameworkElement;
        private FrameworkElement _newFrameworkElement;
        private static readonly int AnimationDuration = 50;

        public static ViewManager Instance()
        {
            return _instance ?? (_instance = new ViewManager());
        }

        public static void Clean()
        {
            _instance?.Clear();
        }

        /// <summary>
        /// Must be called before Add, Remove, Replace or Clean, since they all use the grid stored
        /// here; the grid holds the views and the outer element is the one faded and toasted over.
        /// </summary>
        public void Init(Grid container, FrameworkElement containerElement)
        {
            _containerGrid = container;
            _containerElement = containerElement;
        }

        /// <summary>
        /// Builds the instance through ReflectionHelper from the type's full name and its
        /// assembly's full name.
        /// </summary>
        private T Create<T>()
        {
            var t = typeof(T);
            return ReflectionHelper.CreateInstance<T>(t.FullName, t.Assembly.FullName);
        }

        public T Add<T>() where T : FrameworkElement
        {
            var frameworkElement = Create<T>();            
            Add(frameworkElement);
            return frameworkElement;
        }

        /// <summary>
        /// Only adds the child; this does not change the old/new pair that Replace and the fade
        /// use.
        /// </summary>
        private void Add(FrameworkElement frameworkElement)
        {            
            _containerGrid.Children.Add(frameworkElement);                       
        }

        public void Remove(FrameworkElement frameworkElement)
        {
            _containerGrid.Children.Remove(frameworkElement);
        }

        public void Replace(FrameworkElement frameworkElement)
        {
            // A null view is not accepted; a toast is shown centred on the container for 2000 ms
            // and the current view stays.
            if (frameworkElement == null)
            {
                Toaster.Toast(_containerElement, "替换的主界面不能为空！", false, 0d, 0d,
                                PlacementMode.Center, 2000);
                return;
            }
            // The previous view becomes the one to remove. Example: Replace(A) adds A at once;
            // Replace(B) then sets old=A, new=B and fades, and A is only removed once the fade-out
            // ends.
            _oldFrameworkElement = _newFrameworkElement;
            _newFrameworkElement = frameworkElement;
            if (_oldFrameworkElement == null)
            {
                _containerGrid.Children.Add(frameworkElement);                
            }
            else
            {
                StartAnimation();
            }
        }

        private void Clear()
        {
            _oldFrameworkElement = null;
            _newFrameworkElement = null;
            _containerGrid.Children.Clear();
        }

        private void StartAnimation()
        {
            // Clicks are blocked until FadeOutCompleted restores hit testing.
            _containerElement.IsHitTestVisible = false;
            // Fades down to 0.3 opacity, not zero, over AnimationDuration milliseconds.
            var fade = new DoubleAnimation(0.3, new Duration(TimeSpan.FromMilliseconds(AnimationDuration)));
            fade.Completed += FadeOutCompleted;
            _containerElement.BeginAnimation(UIElement.OpacityProperty, fade);
        }

        private void FadeOutCompleted(object sender, EventArgs e)
        {
            ((AnimationClock)sender).Completed -= FadeOutCompleted;
            _containerElement.IsHitTestVisible = true;
            if (_oldFrameworkElement != null)
            {
                (_oldFrameworkElement as IMainFrame)?.Dispose();
                _containerGrid.Children.Remove(_oldFrameworkElement);
                _oldFrameworkElement = null;
            }
            if (_newFrameworkElement != null)
            {
                _containerGrid.Children.Add(_newFrameworkElement);                               
            }
            // Loaded priority runs after pending layout and render work, so the fade back to full
            // opacity starts once the new view has been laid out.
            _containerElement.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, (ThreadStart) delegate
            {
                var fade = new DoubleAnimation(1, new Duration(TimeSpan.FromMilliseconds(AnimationDuration)));
                _containerElement.BeginAnimation(UIElement.OpacityProperty, fade);
            });
        }

        public ViewManager()
        {
        }
    }
}
