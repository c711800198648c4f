using System;
using System.Threading;
using Server;
using Server.Events;
using Xunit;

namespace Tests
{
    /// <summary>Server's events: Manager.Publish hands them to Publisher's subscribers.</summary>
    public class ServerEventsTests
    {
        [Fact]
        public void Published_event_reaches_subscriber_at_once_or_on_a_new_task()
        {
            var received = new System.Collections.Concurrent.BlockingCollection<BaseEventArgs>();
            EventHandler<BaseEventArgs> subscriber = (sender, e) => received.Add(e);
            Publisher.Instance.Raise_custom_event += subscriber;
            try
            {
                var now = new LoadSettingsResultEvent(true);
                Manager.Publish(now, false);
                Assert.True(received.TryTake(out BaseEventArgs got, 0));
                Assert.Same(now, got);

                var later = new SendFeedbackResponseEvent(false, "offline");
                Manager.Publish(later, new_task: true);
                Assert.True(received.TryTake(out got, 5000));
                Assert.Same(later, got);
            }
            finally { Publisher.Instance.Raise_custom_event -= subscriber; }
        }
    }
}
