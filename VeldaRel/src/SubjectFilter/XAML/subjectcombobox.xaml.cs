/*
 * Wraps an inner ComboBox so that clicking or tapping an item's Border selects the object stored
 * in that Border's Tag and raises SelectionChanged with it. The ItemsSource dependency property is
 * copied onto the inner ComboBox whenever it changes. Stylus-up and mouse-up handlers share the
 * _stylusDone flag so one touch selects an item only once. Both events keep their handlers in
 * private delegate fields that are replaced with lock-free compare-and-swap loops.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using VeldaRel.Annotations;

namespace VeldaRel.SubjectFilter.XAML
{
    /// <summary>
    /// SubjectComboBox.xaml 的交互逻辑
    /// </summary>
    public partial class SubjectComboBox : INotifyPropertyChanged
    {
        /// <summary>
        /// Handler lists behind the two custom events; they are only replaced whole, through
        /// Interlocked.CompareExchange in the event accessors.
        /// </summary>
        private SelectionChangedEvent _selectionChanged;
        private PropertyChangedEventHandler _propertyChanged;
        /// <summary>
        /// Set by a stylus-up so that the mouse-up WPF promotes from the same touch is ignored
        /// once.
        /// </summary>
        private bool _stylusDone;

		public IEnumerable ItemsSource
		{
			get { return (IEnumerable) GetValue(ItemsSourceProperty); }
			set { SetValue(ItemsSourceProperty, value); }
		}

		// Using a DependencyProperty as the backing store for ItemsSource.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ItemsSourceProperty =
			DependencyProperty.Register("ItemsSource", typeof (IEnumerable), typeof (SubjectComboBox), new PropertyMetadata(null, OnItemsSourceChanged));

        /// <summary>
        /// Pushes each new ItemsSource value onto the inner ComboBox; a null new value clears the
        /// ComboBox's items.
        /// </summary>
        private static void OnItemsSourceChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
			if (sender == null || !(sender is SubjectComboBox)) return;
	        var sc = (SubjectComboBox) sender;
			sc.ComboBox.ItemsSource = (IEnumerable) args.NewValue;
        }

	    public SubjectComboBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Add and remove rebuild the delegate list and publish it only if no other thread changed
        /// the field in between, otherwise they retry.
        /// </summary>
        public event SelectionChangedEvent SelectionChanged
        {
            add 
            {
                SelectionChangedEvent handler = _selectionChanged;
                SelectionChangedEvent prevHandler;

                do
                {
                    prevHandler = handler;
                    SelectionChangedEvent newHandler = (SelectionChangedEvent)Delegate.Combine(prevHandler, value);
                    // CompareExchange returns the field's value before the call; if that differs
                    // from prevHandler, another thread won, and the loop repeats with that value.
                    handler = Interlocked.CompareExchange(ref _selectionChanged, newHandler, prevHandler);
                }
                while (!ReferenceEquals(handler, prevHandler));
            }
            remove 
            {
                SelectionChangedEvent handler = _selectionChanged;
                SelectionChangedEvent prevHandler;

                do
                {
                    prevHandler = handler;
                    SelectionChangedEvent newHandler = (SelectionChangedEvent)Delegate.Remove(prevHandler, value);
                    handler = Interlocked.CompareExchange(ref _selectionChanged, newHandler, prevHandler);
                }
                while (!ReferenceEquals(handler, prevHandler));
            }
        }

        /// <summary>
        /// The sender argument is the selected item itself, as passed by ClickComboxItem.
        /// </summary>
        protected virtual void OnSelectionChanged(object sender)
        {
            // Reading the field once into a local keeps a concurrent removal from nulling it
            // between the check and the call.
            SelectionChangedEvent handler = _selectionChanged;

            if (handler != null)
                handler(sender);
        }

        /// <summary>
        /// Opens the drop-down; a no-op if the ComboBox field is still null.
        /// </summary>
        public void Extend()
        {
            if (ComboBox != null)
                ComboBox.IsDropDownOpen = true;
        }

        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                PropertyChangedEventHandler handler = _propertyChanged;
                PropertyChangedEventHandler prevHandler;

                do
                {
                    prevHandler = handler;
                    PropertyChangedEventHandler newHandler = (PropertyChangedEventHandler)Delegate.Combine(prevHandler, value);
                    handler = Interlocked.CompareExchange(ref _propertyChanged, newHandler, prevHandler);
                }
                while (!ReferenceEquals(handler, prevHandler));
            }
            remove
            {
                PropertyChangedEventHandler handler = _propertyChanged;
                PropertyChangedEventHandler prevHandler;

                do
                {
                    prevHandler = handler;
                    PropertyChangedEventHandler newHandler = (PropertyChangedEventHandler)Delegate.Remove(prevHandler, value);
                    handler = Interlocked.CompareExchange(ref _propertyChanged, newHandler, prevHandler);
                }
                while (!ReferenceEquals(handler, prevHandler));
            }
        }

        /// <summary>
        /// With no argument, CallerMemberName fills propertyName with the calling member's name.
        /// </summary>
        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChangedEventHandler handler = _propertyChanged;

            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }


        /// <summary>
        /// After a stylus-up this skips the promoted mouse-up and resets the flag, so a tap yields
        /// one selection instead of two.
        /// </summary>
        private void Bd_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_stylusDone)
            {
                _stylusDone = false;
                return;
            }
            var tag = ((System.Windows.Controls.Border) sender).Tag;
            ClickComboxItem(tag);
        }

        /// <summary>
        /// Handles the event and sets the flag before selecting, so the matching mouse-up is
        /// recognised as a duplicate.
        /// </summary>
        private void Bd_OnStylusUp(object sender, StylusEventArgs e)
        {
            e.Handled = true;
            _stylusDone = true;
            var tag = ((System.Windows.Controls.Border) sender).Tag;
            ClickComboxItem(tag);
        }

        /// <summary>
        /// Items whose Border has no Tag are ignored and raise no event.
        /// </summary>
        private void ClickComboxItem(object item)
        {
            if (item == null)
                return;
            // The selection is set first, so SelectionChanged handlers already see the new
            // SelectedItem.
            ComboBox.SelectedItem = item;
                        OnSelectionChanged(item);
        }
    }
}
