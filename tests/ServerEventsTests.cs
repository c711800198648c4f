/*
 * Checks that Manager.Publish hands an event to Publisher.Instance subscribers. With new_task
 * false the handler runs before Publish returns; with new_task true it may run later on another
 * task. The subscriber is removed in finally so later tests see no extra handler.
 */
using System;
using System.Threading;
using Server;
using Server.Events;
using Xunit;

namespace Tests
{
    /// <summary>Server's events: Manager.Publish hands them to Publisher's subscribers.</summary>
    [LeaveManagerQuiet]
    public class ServerEventsTests
    {
        [Fact]
        public void Published_event_reaches_subscriber_at_once_or_on_a_new_task()
        {
            var now = new LoadSettingsResultEvent(true);
            var later = new SendFeedbackResponseEvent(false, "offline");
            var received = new System.Collections.Concurrent.BlockingCollection<BaseEventArgs>();
            // Manager's own threads publish too; only the two events sent here are kept.
            EventHandler<BaseEventArgs> subscriber = (sender, e) => { if (e == now || e == later) received.Add(e); };
            Publisher.Instance.Raise_custom_event += subscriber;
            try
            {
                Manager.Publish(now, false);
                // A zero timeout is enough only because the first publish ran the handler before
                // returning.
                Assert.True(received.TryTake(out BaseEventArgs got, 0));
                Assert.Same(now, got);

                Manager.Publish(later, new_task: true);
                // The task-based publish may finish after Publish returns, so the test waits up to
                // 5 s.
                Assert.True(received.TryTake(out got, 5000));
                Assert.Same(later, got);
            }
            finally { Publisher.Instance.Raise_custom_event -= subscriber; }
        }
    }
}
