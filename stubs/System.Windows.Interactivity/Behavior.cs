// Stand-in for System.Windows.Interactivity (package not served): Behavior<T>, written from its caller
// (TextBlockFolderPath), with its AssociatedObject and an overridable OnAttached. Nothing attaches
// behaviours here, so this stand-in never calls OnAttached and AssociatedObject stays null.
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
