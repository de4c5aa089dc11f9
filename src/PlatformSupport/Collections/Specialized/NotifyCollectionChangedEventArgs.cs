/*
 * Declares an event handler delegate for collection changes and an event-argument type that adds
 * nothing to System.EventArgs.
 */
namespace PlatformSupport.Collections.Specialized
{
    public delegate void NotifyCollectionChangedEventHandler(object sender, NotifyCollectionChangedEventArgs e);

    public class NotifyCollectionChangedEventArgs : System.EventArgs
    {
    }
}
