// Stand-in for Google Cloud Pub/Sub: the in-memory store of topics, subscriptions and messages
// that both the REST and the gRPC side serve.
namespace PubSubStandIn
{
    /// <summary>
    /// A topic or subscription that the store does not hold.
    /// </summary>
    public class ResourceNotFoundException : Exception
    {
        public ResourceNotFoundException(string resource)
            : base("Resource not found (resource=" + resource + ").")
        {
        }
    }

    /// <summary>
    /// A publish request that the service refuses: a message with empty data and no attributes.
    /// </summary>
    public class InvalidArgumentException : Exception
    {
        public InvalidArgumentException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// A message handed out by a pull, with the ack id that acknowledges it.
    /// </summary>
    public record PulledMessage(string AckId, string MessageId, byte[] Data, DateTime PublishTime);

    /// <summary>
    /// Topics and their subscriptions, named as <c>projects/P/topics/T</c> and
    /// <c>projects/P/subscriptions/S</c>.
    /// </summary>
    public class PubSubStore
    {
        /// <summary>
        /// How long a pulled message stays out on its lease before it is handed out again.
        /// </summary>
        public static readonly TimeSpan AckDeadline = TimeSpan.FromSeconds(10);

        private readonly object _syncRoot = new object();
        private readonly Dictionary<string, List<Subscription>> _topics = new Dictionary<string, List<Subscription>>();
        private readonly Dictionary<string, Subscription> _subscriptions = new Dictionary<string, Subscription>();
        private long _lastMessageId;
        private long _lastAckId;

        /// <summary>
        /// Adds a subscription of a topic, and the topic if it is new.
        /// </summary>
        public void AddSubscription(string project, string subscriptionId, string topicId)
        {
            string topic = TopicName(project, topicId);
            if (!this._topics.TryGetValue(topic, out var subscriptions))
            {
                subscriptions = new List<Subscription>();
                this._topics[topic] = subscriptions;
            }
            var subscription = new Subscription();
            subscriptions.Add(subscription);
            this._subscriptions[SubscriptionName(project, subscriptionId)] = subscription;
        }

        public static string TopicName(string project, string topicId)
        {
            return "projects/" + project + "/topics/" + topicId;
        }

        public static string SubscriptionName(string project, string subscriptionId)
        {
            return "projects/" + project + "/subscriptions/" + subscriptionId;
        }

        /// <summary>
        /// Gives each message a new id and a publish time and copies it to every subscription of the topic.
        /// A request with an empty message is refused as a whole, since the provider sends no attributes.
        /// </summary>
        public List<string> Publish(string topic, IEnumerable<byte[]> messages)
        {
            lock (this._syncRoot)
            {
                if (!this._topics.TryGetValue(topic, out var subscriptions))
                {
                    throw new ResourceNotFoundException(topic);
                }
                var list = messages.ToList();
                if (list.Any(data => data.Length == 0))
                {
                    throw new InvalidArgumentException("A message in the publish request has empty data and no attributes.");
                }
                var ids = new List<string>();
                foreach (var data in list)
                {
                    var message = new StoredMessage((++this._lastMessageId).ToString(), data, DateTime.UtcNow);
                    foreach (var subscription in subscriptions)
                    {
                        subscription.Messages.Add(new Delivery { Message = message });
                    }
                    ids.Add(message.Id);
                }
                return ids;
            }
        }

        /// <summary>
        /// Hands out up to maxMessages messages that are neither acknowledged nor out on a lease,
        /// each with a new ack id.
        /// </summary>
        public List<PulledMessage> Pull(string subscription, int maxMessages)
        {
            lock (this._syncRoot)
            {
                var now = DateTime.UtcNow;
                var pulled = new List<PulledMessage>();
                foreach (var delivery in this.Find(subscription).Messages)
                {
                    if (pulled.Count >= maxMessages)
                    {
                        break;
                    }
                    if (delivery.LeaseEnd > now)
                    {
                        continue;
                    }
                    delivery.AckId = (++this._lastAckId).ToString();
                    delivery.LeaseEnd = now + AckDeadline;
                    pulled.Add(new PulledMessage(delivery.AckId, delivery.Message.Id, delivery.Message.Data, delivery.Message.PublishTime));
                }
                return pulled;
            }
        }

        /// <summary>
        /// Drops the messages whose current ack ids are given.
        /// </summary>
        public void Acknowledge(string subscription, IEnumerable<string> ackIds)
        {
            lock (this._syncRoot)
            {
                var acknowledged = new HashSet<string>(ackIds);
                this.Find(subscription).Messages.RemoveAll(delivery => delivery.AckId != null && acknowledged.Contains(delivery.AckId));
            }
        }

        private Subscription Find(string subscription)
        {
            if (!this._subscriptions.TryGetValue(subscription, out var found))
            {
                throw new ResourceNotFoundException(subscription);
            }
            return found;
        }

        private record StoredMessage(string Id, byte[] Data, DateTime PublishTime);

        private class Delivery
        {
            public StoredMessage Message;
            public string AckId;
            public DateTime LeaseEnd;
        }

        private class Subscription
        {
            public readonly List<Delivery> Messages = new List<Delivery>();
        }
    }
}
