// Stand-in for System.Windows.Interactivity (package not served): Behavior<T>, written from its caller
// (TextBlockFolderPath): the object it is attached to, and OnAttached when it is attached.
namespace System.Windows.Interactivity
{
    public abstract class Behavior<T> : DependencyObject where T : DependencyObject
    {
        protected T AssociatedObject { get; private set; }

        protected virtual void OnAttached()
        {
        }
    }
}
