using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using ORiN2.ManagedCaoProvBase;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CaoProv.Google.CloudPubSub.Tests
{
    /// <summary>
    /// One OnMessage event as the engine received it.
    /// </summary>
    public class Event
    {
        public int Number;
        public int ErrorLevel;
        public string Description;
        public string Destination;
        public string Value;
    }

    /// <summary>
    /// Drives a controller as the stand-in engine does and records its events.
    /// </summary>
    public sealed class Engine : IDisposable
    {
        /// <summary>
        /// The stand-in's state folder and proxy, set by run.sh.
        /// </summary>
        public static readonly string State = Environment.GetEnvironmentVariable("STANDIN_STATE");
        public static readonly string Proxy = Environment.GetEnvironmentVariable("STANDIN_PROXY");

        public readonly CaoManagedProvController Controller = new CaoManagedProvController();
        public readonly ConcurrentQueue<Event> Events = new ConcurrentQueue<Event>();

        public Engine()
        {
            this.Controller.MessageFired += (message, errorLevel) => this.Events.Enqueue(new Event
            {
                Number = message.Number,
                ErrorLevel = errorLevel,
                Description = message.Description,
                Destination = message.Destination,
                Value = (string)message.Value,
            });
        }

        /// <summary>
        /// Connects through the stand-in: 0 with its service-account file, 1 with its OAuth client file.
        /// </summary>
        public static Engine Connect(int credentialType, string extra = "")
        {
            var engine = new Engine();
            string file = Path.Combine(State, credentialType == 0 ? "service-account.json" : "oauth-client.json");
            engine.Controller.Connect("c", $"CredentialType={credentialType},CredentialFile={file},RefreshToken=any,ProjectId=demo,UseProxy=true,ProxyUri={Proxy}{extra}");
            return engine;
        }

        public Event[] Of(string description, string destination)
        {
            return this.Events.Where(e => e.Description == description && e.Destination == destination).ToArray();
        }

        /// <summary>
        /// Waits up to 30 seconds for a condition.
        /// </summary>
        public static void WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 300 && !condition(); i++)
            {
                Thread.Sleep(100);
            }
            Assert.True(condition());
        }

        /// <summary>
        /// Reads a subscriber's Value until it has given count messages in all.
        /// </summary>
        public static List<string> ReadUntil(CaoManagedProvVariableBase subscriber, int count)
        {
            var received = new List<string>();
            WaitFor(() =>
            {
                received.AddRange((List<string>)subscriber.Value);
                return received.Count >= count;
            });
            return received;
        }

        public void Dispose()
        {
            this.Controller.Disconnect();
        }
    }
}
