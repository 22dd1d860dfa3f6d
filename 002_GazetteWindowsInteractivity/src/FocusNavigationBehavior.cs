using System.Windows.Input;

namespace Gazette.Windows.Interactivity
{
    /// <summary>
    /// Moves keyboard focus in Direction when Key is pressed with no modifier keys held.
    /// </summary>
    public sealed class FocusNavigationBehavior : Behavior<System.Windows.UIElement>
    {
        public Key Key { get; set; }
        public FocusNavigationDirection Direction { get; set; }

        public FocusNavigationBehavior()
        {
        }

        protected override void OnAttached()
        {
            // PreviewKeyDown tunnels, so it fires before any KeyDown handler inside the element.
            AssociatedObject.PreviewKeyDown += AssociatedObjectOnKeyDown;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.PreviewKeyDown -= AssociatedObjectOnKeyDown;
        }

        private void AssociatedObjectOnKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.Modifiers == ModifierKeys.None &&
                e.Key == Key)
            {
                (e.OriginalSource as System.Windows.UIElement)?.Let(_ =>
                {
                    // Focus moves from the element that received the key, which may be a child of
                    // the associated object. A key that moved focus is used up here.
                    e.Handled = _.MoveFocus(new TraversalRequest(Direction));
                });
            }
        }
    }
}
