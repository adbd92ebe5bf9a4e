/*
 * Shows a child window that closes when the mouse is pressed on the element that opened it, and
 * that moves along with its owner window. Each constructor hooks a preview mouse-down handler on
 * that element, the owner window's LocationChanged, and the dialog's own ContentRendered and
 * Closed events; Closed undoes the first two. While the dialog is open, the owner element carries
 * the attached IsDisplayed value true, so bindings or triggers on it can react.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;

namespace SonicStudio3
{
    public class AutoCloseDialog : Window
    {
        /// <summary>
        /// Attached to the owner element, not to the dialog; it defaults to false and is set here
        /// only by the constructors and the Closed handler.
        /// </summary>
        public static readonly DependencyProperty IsDisplayedProperty =
            DependencyProperty.RegisterAttached("IsDisplayed", typeof(bool), typeof(AutoCloseDialog), new PropertyMetadata(false));

        private double _leftOffset;
        private double _topOffset;
        /// <summary>
        /// The element whose presses close the dialog; in the parameterless constructor it is the
        /// main window itself.
        /// </summary>
        private UIElement _elementOwner;

        public AutoCloseDialog()
        {
            _elementOwner = Application.Current.MainWindow;
            Owner = Application.Current.MainWindow;

            // The handler sits on the owner until the dialog closes, and the final true makes it
            // see presses that were already handled. A press on the owner closes the dialog.
            _elementOwner.AddHandler(Mouse.PreviewMouseDownEvent, new MouseButtonEventHandler(OnElementOwnerMouseDown), true);

            this.Owner.LocationChanged += Owner_LocationChanged;
            ContentRendered += AutoCloseDialog_ContentRendered;
            Closed += AutoCloseDialog_Closed;

            _elementOwner.SetValue(IsDisplayedProperty, true);
        }

        public AutoCloseDialog(UIElement elementOwner)
        {
            _elementOwner = elementOwner;
            var parentWindow = GetParentWindow(elementOwner);
            // elementOwner must have a Window among its logical ancestors, because the
            // LocationChanged subscription below reads Owner.
            Owner = parentWindow;

            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            WindowStyle = WindowStyle.None;

            elementOwner.AddHandler(Mouse.PreviewMouseDownEvent,
                new MouseButtonEventHandler(OnElementOwnerMouseDown), true);

            this.Owner.LocationChanged += Owner_LocationChanged;
            ContentRendered += AutoCloseDialog_ContentRendered;
            Closed += AutoCloseDialog_Closed;

            _elementOwner.SetValue(IsDisplayedProperty, true);
        }

        void AutoCloseDialog_Closed(object sender, EventArgs e)
        {
            // A new delegate instance is enough to remove the handler, because delegates compare
            // equal when their target and method match.
            _elementOwner.RemoveHandler(Mouse.PreviewMouseDownEvent, new MouseButtonEventHandler(OnElementOwnerMouseDown));
            this.Owner.LocationChanged -= Owner_LocationChanged;
            _elementOwner.SetValue(IsDisplayedProperty, false);
        }

        void OnElementOwnerMouseDown(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        void AutoCloseDialog_ContentRendered(object sender, EventArgs e)
        {
            // Offsets are taken after the first render, once WPF has placed the window. For
            // example, owner Left 100 and dialog Left 250 give an offset of 150; an owner moved to
            // 300 then puts the dialog at 450 in Owner_LocationChanged.
            _leftOffset = Left - Owner.Left;
            _topOffset = Top - Owner.Top;
        }

        void Owner_LocationChanged(object sender, EventArgs e)
        {
            Left = this.Owner.Left + _leftOffset;
            Top = this.Owner.Top + _topOffset;
        }

        private Window GetParentWindow(DependencyObject element)
        {
            DependencyObject parent = element;
            while (parent != null)
            {
                if (parent is Window)
                {
                    return parent as Window;
                }
                parent = LogicalTreeHelper.GetParent(parent);
            }

            return null;
        }

        public static void SetIsDisplayed(UIElement element, bool value)
        {
            element.SetValue(IsDisplayedProperty, value);
        }

        public static bool GetIsDisplayed(UIElement element)
        {
            return (bool)element.GetValue(IsDisplayedProperty);
        }
    }
}
