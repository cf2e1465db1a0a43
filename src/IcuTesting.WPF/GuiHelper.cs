/*
 * Drives and inspects a running WPF interface from test code: it locates windows and elements,
 * walks the visual tree, and simulates clicks, text entry, key presses and resizing. Name lookup
 * gathers every FrameworkElement under a window and indexes it by its Name, its Tag and, for
 * content controls, its Content, keeping only short strings as keys. Input is simulated either
 * through UI Automation patterns or by raising routed events directly on the element. Property
 * changes are pushed through to any binding source at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Input;
using System.Windows.Data;

namespace IcuTesting.WPF
{
    public class GuiHelper
    {
        public Window FindActiveWindow()
        {
            var ws = AllWindows().OfType<Window>();
            return ws.FirstOrDefault( w => w.IsActive );
        }

        public WindowCollection AllWindows()
        {
            return Application.Current.Windows;
        }
        /// <summary>
        /// Uses the root's XAML name scope through FindName rather than the tree walk. It also
        /// casts the result, so an element of another type raises InvalidCastException instead of
        /// the not-found error.
        /// </summary>
        public T Find<T>(FrameworkElement root, string name) where T : Visual
        {
            if (root == null)
            {
                throw new ArgumentNullException("root");
            }
            var t = (T)root.FindName(name);
            if (t == null)
            {
                throw new ArgumentOutOfRangeException("name", "Cannot find '" + name + "'");
            }
            return t;
        }

        public IEnumerable<T> FindAll<T>(Visual root) where T : Visual
        {
            // ToList runs the whole walk now, so later changes to the tree don't affect the
            // returned list.
            return GetAllVisuals(root).Where(v => v is T).Cast<T>().ToList();
        }
        /// <summary>
        /// A lazy depth-first, pre-order walk: for children A (which contains B) and C it yields A,
        /// B, C. The root itself is not yielded.
        /// </summary>
        public IEnumerable<Visual> GetAllVisuals( Visual root )
        {
            int count = VisualTreeHelper.GetChildrenCount(root);
            for (int i = 0; i < count; ++i)
            {
                var v = (Visual)VisualTreeHelper.GetChild(root, i);
                yield return v;
                foreach (var child in GetAllVisuals(v))
                {
                    yield return child;
                }
            }
        }
        /// <summary>
        /// Returns the first of Name, Tag and Content that is a string of 1 to 15 characters, or
        /// null if none is.
        /// </summary>
        public string GetName(FrameworkElement ui)
        {
            return this.get_names(ui).FirstOrDefault( this.isValidName ) as string;
        }
        /// <summary>
        /// Each element can appear under up to three keys, so a button named "okBtn" with Content
        /// "OK" is found under both. Keys are trimmed, so Content " OK " is found as "OK".
        /// </summary>
        internal ILookup<string, FrameworkElement> controlLookup(Window w)
        {            
            var v = (
                from ui in FindAll<FrameworkElement>(w) 
                from s in  get_names(ui)
                select new { ui, s }
                ).Where( a => isValidName(a.s));

            return v.ToLookup( x => x.s.ToString().Trim(), x => x.ui);
        }
        IEnumerable<object> get_names(FrameworkElement ui)
        {
            yield return ui.Name;
            yield return ui.Tag;
            var cc = ui as ContentControl;
            if (cc != null)
            {
                yield return cc.Content;
            }
        }
        /// <summary>
        /// Only non-empty strings of at most 15 characters count as names. Non-string Tags or
        /// Content and long captions, such as a 22-character label text, are skipped. The length is
        /// checked before trimming.
        /// </summary>
        bool isValidName(object name)
        {
            var s = name as string;
            if (string.IsNullOrEmpty(s))
            {
                return false;
            }
            if (s.Length > 15)
            {
                return false;
            }
            return true;
        }
        private IInvokeProvider GetPeer(UIElement control, PatternInterface pattern)
        {
            AutomationPeer peer = UIElementAutomationPeer.CreatePeerForElement(control);
            return peer.GetPattern(pattern) as IInvokeProvider;
        }
        public void Click(System.Windows.Controls.Primitives.ButtonBase button)
        {
            this.Invoke( button );
        }
        /// <summary>
        /// Uses the element's automation Invoke pattern. Elements without that pattern, such as a
        /// CheckBox, are toggled through the Toggle pattern instead.
        /// </summary>
        public void Invoke(UIElement ui)
        {
            if (ui == null)
            {
                throw new ArgumentNullException("button");
            }
            var provider = this.GetPeer(ui, PatternInterface.Invoke);
            if (provider == null)
            {
                var toggle = UIElementAutomationPeer.CreatePeerForElement(ui).GetPattern(PatternInterface.Toggle) as IToggleProvider;
                toggle.Toggle();
                return;
            }
            provider.Invoke();
        }
        /// <summary>
        /// The offsets are added to the current size, so negative values shrink the window; e.g. a
        /// width of 800 with offset -100 gives 700.
        /// </summary>
        public void ResizeWindow(Window window, double widthOffset, double heightOffset)
        {
            if (window == null)
            {
                throw new ArgumentNullException("window");
            }
            window.Width += widthOffset;
            window.Height += heightOffset;            
        }
        public void SetText(TextBox textBox, string value)
        {
            this.SetProperty( textBox, TextBox.TextProperty, value );
        }
        /// <summary>
        /// Sets the value, then forces the binding to write to its source right away. TextBox.Text
        /// bindings otherwise wait for lost focus, so a bound view model would not yet see the new
        /// text.
        /// </summary>
        public void SetProperty( FrameworkElement control, DependencyProperty prop, object value )
        {
            if (control == null)
            {
                throw new ArgumentNullException("control");
            }
            control.SetValue(prop, value);

            BindingExpression be = control.GetBindingExpression(prop);
            if (be != null)
            {
                be.UpdateSource();                
            }
        }
        public void TypeString(  UIElement control, string message )
        {
            TypeString( control, message, true );
        }
        /// <summary>
        /// Focuses the control and raises TextInput with the whole string as one composition, as if
        /// it had been typed. Moving focus to the next element afterwards lets focus-dependent
        /// behaviour, such as LostFocus binding updates, take place.
        /// </summary>
        public void TypeString(  UIElement control, string message, bool moveFocus )
        {
            if (control == null)
            {
                throw new ArgumentNullException("control");
            }
            TextComposition composition = new TextComposition(InputManager.Current, control, message);
            TextCompositionEventArgs textEvent = new TextCompositionEventArgs(Keyboard.PrimaryDevice, composition);

            textEvent.RoutedEvent = UIElement.TextInputEvent;

            control.Focus();
            control.RaiseEvent(textEvent);
            if (moveFocus)
            {
                control.MoveFocus( new TraversalRequest( FocusNavigationDirection.Next ) );
            }
        }
        /// <summary>
        /// Raises only KeyDown on the control, with timestamp 0 and no matching KeyUp, and does not
        /// focus the control first.
        /// </summary>
        public void TypeKey(  UIElement control, Key key)
        {
            if (control == null)
            {
                throw new ArgumentNullException("control");
            }
            var device = Keyboard.PrimaryDevice;
            
            var keyEvent = new KeyEventArgs (device, device.ActiveSource, 0, key);
            keyEvent.RoutedEvent = Keyboard.KeyDownEvent;
            control.RaiseEvent(keyEvent);
        }
    }
}
