using System;

namespace Server.Events
{
    /// <summary>
    /// Base of every event the Server publishes to its clients.
    /// </summary>
    public class BaseEventArgs : EventArgs { }

    /// <summary>
    /// The one channel between Server and its clients: clients subscribe to Raise_custom_event
    /// and tell the events apart by type; Manager.Publish hands each event here.
    /// </summary>
    public sealed class Publisher
    {
        public static Publisher Instance { get; } = new Publisher();

        public event EventHandler<BaseEventArgs> Raise_custom_event;

        public void Publish(BaseEventArgs base_event)
        {
            Raise_custom_event?.Invoke(this, base_event);
        }
    }
}
