using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CaoProv.Google.CloudPubSub.Tests
{
    /// <summary>
    /// Publish and subscribe with a service-account credential, over gRPC to the Pub/Sub stand-in.
    /// </summary>
    public class ServiceCredentialPubSubTests
    {
        [Fact]
        public void Publish_RaisesMessageIdAndTheSubscriberGetsAndAcknowledgesIt()
        {
            using (var engine = Engine.Connect(0))
            {
                var subscriber = engine.Controller.AddVariable("sub", "OperationMode=1,SubscriptionId=grpc-sub,ReceiveType=0,PollingSpan=1");
                engine.Controller.AddVariable("pub", "OperationMode=0,TopicId=grpc-topic").Value = "over gRPC";

                Engine.WaitFor(() => engine.Of("Message ID", "grpc-topic").Length == 1);
                var message = JObject.Parse(Assert.Single(Engine.ReadUntil(subscriber, 1)));
                Assert.Equal("over gRPC", (string)message["data"]);
                Assert.Equal(engine.Of("Message ID", "grpc-topic")[0].Value, (string)message["messageId"]);
                // The message queued in Value and the one raised as an event are the same JSON.
                Assert.Equal(message, JObject.Parse(Assert.Single(engine.Of("Subscribe Message", "grpc-sub")).Value));
                // Past the stand-in's 10-second ack deadline an unacknowledged message comes again.
                Thread.Sleep(11000);
                Assert.Single(engine.Of("Subscribe Message", "grpc-sub"));
            }
        }

        [Fact]
        public void PublishToUnknownTopic_RaisesErrorWithTheNotFoundDetail()
        {
            using (var engine = Engine.Connect(0))
            {
                engine.Controller.AddVariable("pub", "OperationMode=0,TopicId=missing-topic").Value = "lost";

                Engine.WaitFor(() => engine.Of("Error", "missing-topic").Length == 1);
                Assert.Equal("Resource not found (resource=projects/demo/topics/missing-topic).", engine.Of("Error", "missing-topic")[0].Value);
            }
        }

        [Fact]
        public void MessagesPublishedWithOneCredentialType_AreReceivedWithTheOther()
        {
            using (var rest = Engine.Connect(1))
            using (var grpc = Engine.Connect(0))
            {
                // Two engines, one per credential type, subscribe through two subscriptions of
                // cross-topic, and each subscription must get both messages whichever side
                // published them.
                var restSubscriber = rest.Controller.AddVariable("sub", "OperationMode=1,SubscriptionId=cross-oauth-sub,ReceiveType=2,PollingSpan=1");
                var grpcSubscriber = grpc.Controller.AddVariable("sub", "OperationMode=1,SubscriptionId=cross-sub,ReceiveType=2,PollingSpan=1");

                rest.Controller.AddVariable("pub", "OperationMode=0,TopicId=cross-topic").Value = "from REST";
                grpc.Controller.AddVariable("pub", "OperationMode=0,TopicId=cross-topic").Value = "from gRPC";

                // Sorting makes the comparison ignore the order in which the two messages arrive.
                var expected = new[] { "from REST", "from gRPC" }.OrderBy(d => d);
                Assert.Equal(expected, Engine.ReadUntil(restSubscriber, 2).Select(m => (string)JObject.Parse(m)["data"]).OrderBy(d => d));
                Assert.Equal(expected, Engine.ReadUntil(grpcSubscriber, 2).Select(m => (string)JObject.Parse(m)["data"]).OrderBy(d => d));
            }
        }
    }
}
