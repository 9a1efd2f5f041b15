// Stand-in for Google Cloud Pub/Sub's gRPC API: Publish, Pull and Acknowledge over the same
// store as the REST side; the other methods stay unimplemented.
using Google.Cloud.PubSub.V1;
using Google.Protobuf;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;

namespace PubSubStandIn
{
    /// <summary>
    /// google.pubsub.v1.Publisher.
    /// </summary>
    public class PublisherService : Publisher.PublisherBase
    {
        private readonly PubSubStore _store;

        public PublisherService(PubSubStore store)
        {
            this._store = store;
        }

        public override Task<PublishResponse> Publish(PublishRequest request, ServerCallContext context)
        {
            return GrpcCall.Run(context, () =>
            {
                var response = new PublishResponse();
                // Only each message's data reaches the store: attributes and an ordering key in
                // the request are dropped, while Pub/Sub keeps a message's attributes and delivers
                // them with it.
                response.MessageIds.Add(this._store.Publish(request.Topic, request.Messages.Select(message => message.Data.ToByteArray())));
                return response;
            });
        }
    }

    /// <summary>
    /// google.pubsub.v1.Subscriber.
    /// </summary>
    public class SubscriberService : Subscriber.SubscriberBase
    {
        private readonly PubSubStore _store;

        public SubscriberService(PubSubStore store)
        {
            this._store = store;
        }

        public override Task<PullResponse> Pull(PullRequest request, ServerCallContext context)
        {
            return GrpcCall.Run(context, () =>
            {
                var response = new PullResponse();
                foreach (var message in this._store.Pull(request.Subscription, request.MaxMessages))
                {
                    response.ReceivedMessages.Add(new ReceivedMessage
                    {
                        AckId = message.AckId,
                        Message = new PubsubMessage
                        {
                            Data = ByteString.CopyFrom(message.Data),
                            MessageId = message.MessageId,
                            PublishTime = Timestamp.FromDateTime(message.PublishTime),
                        },
                    });
                }
                return response;
            });
        }

        public override Task<Empty> Acknowledge(AcknowledgeRequest request, ServerCallContext context)
        {
            return GrpcCall.Run(context, () =>
            {
                this._store.Acknowledge(request.Subscription, request.AckIds);
                return new Empty();
            });
        }
    }

    /// <summary>
    /// Checks the Bearer token and turns an unknown resource into NotFound and an invalid request
    /// into InvalidArgument.
    /// </summary>
    internal static class GrpcCall
    {
        internal static Task<T> Run<T>(ServerCallContext context, Func<T> call)
        {
            // Any header value that begins with "Bearer " passes, whatever the token. Pub/Sub
            // checks the token and answers Unauthenticated for one it does not accept.
            if (context.RequestHeaders.GetValue("authorization")?.StartsWith("Bearer ") != true)
            {
                throw new RpcException(new Status(StatusCode.Unauthenticated, "Request is missing required authentication credential."));
            }
            try
            {
                return Task.FromResult(call());
            }
            catch (ResourceNotFoundException e)
            {
                throw new RpcException(new Status(StatusCode.NotFound, e.Message));
            }
            catch (InvalidArgumentException e)
            {
                throw new RpcException(new Status(StatusCode.InvalidArgument, e.Message));
            }
        }
    }
}
