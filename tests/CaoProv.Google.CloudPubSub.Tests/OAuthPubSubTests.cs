using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CaoProv.Google.CloudPubSub.Tests
{
    /// <summary>
    /// Publish and subscribe with an OAuth credential, over REST to the Pub/Sub stand-in.
    /// </summary>
    public class OAuthPubSubTests
    {
        [Fact]
        public void PublishTwoTexts_EachReceiveTypeQueuesOrRaisesThem()
        {
            using (var engine = Engine.Connect(1))
            {
                // All three subscriptions get both messages published to oauth-topic. ReceiveType
                // 0 both queues messages in Value and raises events, 1 only raises events, and 2
                // only queues them, as the asserts below show.
                var all = engine.Controller.AddVariable("all", "OperationMode=1,SubscriptionId=oauth-sub,ReceiveType=0,PollingSpan=1");
                var events = engine.Controller.AddVariable("events", "OperationMode=1,SubscriptionId=oauth-event-sub,ReceiveType=1,PollingSpan=1");
                var items = engine.Controller.AddVariable("items", "OperationMode=1,SubscriptionId=oauth-item-sub,ReceiveType=2,PollingSpan=1");
                var publisher = engine.Controller.AddVariable("pub", "OperationMode=0,TopicId=oauth-topic");

                publisher.Value = "first";
                publisher.Value = "second";

                Engine.WaitFor(() => engine.Of("Message ID", "oauth-topic").Length == 2);
                // Both the event ids and the messageIds read back are sorted the same way, so the
                // comparison does not depend on arrival order.
                var ids = engine.Of("Message ID", "oauth-topic").Select(e => e.Value).OrderBy(id => id).ToArray();
                Assert.NotEqual(ids[0], ids[1]);
                // ReadUntil adds up successive reads of Value until it has two, so messages may
                // arrive across several polls.
                var received = Engine.ReadUntil(all, 2);
                var messages = received.Select(JObject.Parse).ToArray();
                Assert.Equal(new[] { "first", "second" }, messages.Select(m => (string)m["data"]).OrderBy(d => d));
                Assert.Equal(ids, messages.Select(m => (string)m["messageId"]).OrderBy(id => id));
                // The strings queued in Value and the strings raised as events must be the same
                // JSON texts.
                Assert.Equal(received.OrderBy(m => m), engine.Of("Subscribe Message", "oauth-sub").Select(e => e.Value).OrderBy(m => m));

                Assert.Equal(2, Engine.ReadUntil(items, 2).Count);
                Engine.WaitFor(() => engine.Of("Subscribe Message", "oauth-event-sub").Length == 2);
                Assert.Empty(engine.Of("Subscribe Message", "oauth-item-sub"));
                // ReceiveType 1 leaves nothing to read from Value.
                Assert.Empty((List<string>)events.Value);
            }
        }

        [Fact]
        public void QuickWritesRightAfterConnect_EachGetItsOwnMessageId()
        {
            using (var engine = Engine.Connect(1))
            {
                var publisher = engine.Controller.AddVariable("pub", "OperationMode=0,TopicId=topic");

                // Twenty writes in a row right after Connect, without waiting for any publish to
                // finish.
                for (int i = 0; i < 20; i++)
                {
                    publisher.Value = "quick " + i;
                }

                // The wait counts every event on the topic, Message ID or Error. The extra second
                // lets late events arrive, so that the checks for no Error and 20 distinct ids see
                // them too.
                Engine.WaitFor(() => engine.Events.Count(e => e.Destination == "topic") >= 20);
                Thread.Sleep(1000);
                Assert.Empty(engine.Of("Error", "topic"));
                Assert.Equal(20, engine.Of("Message ID", "topic").Select(e => e.Value).Distinct().Count());
            }
        }

        [Fact]
        public void PulledMessage_IsAcknowledgedAndReleaseStopsPolling()
        {
            using (var engine = Engine.Connect(1))
            {
                var subscriber = engine.Controller.AddVariable("sub", "OperationMode=1,SubscriptionId=ack-sub,ReceiveType=0,PollingSpan=1");
                var publisher = engine.Controller.AddVariable("pub", "OperationMode=0,TopicId=ack-topic");

                publisher.Value = "once";
                Engine.WaitFor(() => engine.Of("Subscribe Message", "ack-sub").Length == 1);
                // Past the stand-in's 10-second ack deadline an unacknowledged message comes again.
                Thread.Sleep(11000);
                Assert.Single(engine.Of("Subscribe Message", "ack-sub"));

                // After Release, the second publish is confirmed by its Message ID. Three more
                // seconds, about three polling spans, must bring no new Subscribe Message.
                engine.Controller.Release(subscriber);
                publisher.Value = "after release";
                Engine.WaitFor(() => engine.Of("Message ID", "ack-topic").Length == 2);
                Thread.Sleep(3000);
                Assert.Single(engine.Of("Subscribe Message", "ack-sub"));
            }
        }

        [Fact]
        public void ProxyWithoutUri_PublishesThroughTheDefaultProxy()
        {
            // No system proxy applies to the scope address that the provider looks up, and
            // Mono's handler takes its default proxy from https_proxy.
            Environment.SetEnvironmentVariable("https_proxy", Engine.Proxy);
            // The finally block clears https_proxy, because the environment variable is set for
            // the whole process.
            try
            {
                using (var engine = new Engine())
                {
                    // UseProxy=true without a ProxyUri, so the publish can only get through the
                    // proxy named in https_proxy.
                    engine.Controller.Connect("c", $"CredentialType=1,CredentialFile={Path.Combine(Engine.State, "oauth-client.json")},RefreshToken=any,ProjectId=demo,UseProxy=true");
                    engine.Controller.AddVariable("pub", "OperationMode=0,TopicId=topic").Value = "default proxy";

                    Engine.WaitFor(() => engine.Events.Any(e => e.Destination == "topic"));
                    Assert.Single(engine.Of("Message ID", "topic"));
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("https_proxy", null);
            }
        }

        [Fact]
        public void PublishToUnknownTopic_RaisesError()
        {
            using (var engine = Engine.Connect(1))
            {
                engine.Controller.AddVariable("pub", "OperationMode=0,TopicId=missing-topic").Value = "lost";

                Engine.WaitFor(() => engine.Of("Error", "missing-topic").Length == 1);
                Assert.Contains("404", engine.Of("Error", "missing-topic")[0].Value);
            }
        }

        [Fact]
        public void WrongClientSecret_RaisesError()
        {
            string file = Path.GetTempFileName();
            var client = JObject.Parse(File.ReadAllText(Path.Combine(Engine.State, "oauth-client.json")));
            client["installed"]["client_secret"] = "wrong";
            File.WriteAllText(file, client.ToString());
            var engine = new Engine();
            engine.Controller.Connect("c", $"CredentialType=1,CredentialFile={file},RefreshToken=any,ProjectId=demo,UseProxy=true,ProxyUri={Engine.Proxy}");

            engine.Controller.AddVariable("pub", "OperationMode=0,TopicId=topic").Value = "refused";

            Engine.WaitFor(() => engine.Of("Error", "topic").Length == 1);
            Assert.Contains("401", engine.Of("Error", "topic")[0].Value);
            engine.Dispose();
            File.Delete(file);
        }

        [Fact]
        public void EventDisable_RaisesNoEvents()
        {
            // With @EventDisable=true the subscriber still queues the message in Value, but no
            // event of any kind is raised, not even Message ID.
            using (var engine = Engine.Connect(1, ",@EventDisable=true"))
            {
                var subscriber = engine.Controller.AddVariable("sub", "OperationMode=1,SubscriptionId=quiet-sub,ReceiveType=0,PollingSpan=1");
                engine.Controller.AddVariable("pub", "OperationMode=0,TopicId=quiet-topic").Value = "quiet";

                Engine.ReadUntil(subscriber, 1);
                Assert.Empty(engine.Events);
            }
        }
    }
}
