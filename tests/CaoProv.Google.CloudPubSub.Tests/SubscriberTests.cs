/*
 * Checks that a subscriber fed more than ten thousand messages in one pull keeps only the newest
 * ten thousand and raises one event for the dropped message. A stub feed returns the batch and
 * cancels its own token, so polling stops after a single pull.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GoogleCloudPubSub.Subscribe;
using Newtonsoft.Json;
using Xunit;

namespace CaoProv.Google.CloudPubSub.Tests
{
    public class SubscriberTests
    {
        /// <summary>
        /// Hands out one batch of messages, then cancels the polling.
        /// </summary>
        private class OneBatch : ISubscriber
        {
            internal readonly CancellationTokenSource Cancel = new CancellationTokenSource();
            internal List<string> Batch;

            public Task<List<string>> PullAsync(CancellationToken ct)
            {
                // Cancelling before returning means the batch is still handed back, but the next
                // wait in the polling loop ends.
                this.Cancel.Cancel();
                return Task.FromResult(this.Batch);
            }
        }

        [Fact]
        public async Task QueuePastTenThousand_DropsTheOldestWithAnEvent()
        {
            // 10001 messages, one over the 10000 asserted below, with messageIds "0" to "10000".
            var feed = new OneBatch { Batch = Enumerable.Range(0, 10001).Select(i => JsonConvert.SerializeObject(new { data = "m", messageId = i.ToString() })).ToList() };
            var option = new VariableOption();
            option.SetVariableOption("OperationMode=1,SubscriptionId=s,ReceiveType=2,PollingSpan=1");
            var events = new List<(string, string, string)>();
            var subscriber = new Subscriber(feed, option, message => events.Add((message.Description, message.Destination, message.Value)));

            // The stub's cancellation surfaces from the polling call as TaskCanceledException,
            // which ends the test's wait.
            await Assert.ThrowsAnyAsync<TaskCanceledException>(() => subscriber.PollingMessageAsync(feed.Cancel.Token));

            // The value "0" is the messageId of the first message, the one that was dropped.
            Assert.Equal(("Exceed Queue Limit", "s", "0"), Assert.Single(events));
            var queued = subscriber.GetValue();
            Assert.Equal(10000, queued.Count);
            // The queue keeps arrival order: the messages with ids "1" to "10000".
            Assert.Equal(feed.Batch.Skip(1), queued);
        }
    }
}
