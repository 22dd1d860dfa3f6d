using System.Windows;

namespace Gazette.Windows.Interactivity
{
    /// <summary>
    /// An object that can be attached to one DependencyObject at a time.
    /// </summary>
    public interface IAttachableObject
    {
        DependencyObject AssociatedObject { get; }

        void Attach(DependencyObject dependencyObject);

        void Detach();
    }
}
