/*
 * Defines the event records passed to the onMessage callback and the subclasses that fill them for
 * each event kind. Each subclass sets the level, type number and description from Constant, puts
 * the topic or subscription ID in Destination, and puts the payload in Value. The message-ID,
 * subscribe and queue-limit models are created once per Publisher or Subscriber and reused.
 * SetValue refreshes Datetime and Value before each raise, so a callback that keeps the object
 * sees it change on the next event.
 */
using Grpc.Core;
using System;
using System.Net.Http;

namespace CaoProv.Google.CloudPubSub
{
    internal class Model
    {
        internal class OnMessageModel
        {
            internal int ErrorLevel;
            internal int MessageTypeNumber;
            internal string Destination;
            internal string Description;
            internal string Value;
            /// <summary>
            /// Set when the object is built. The reused subclasses overwrite it in SetValue, while
            /// error models keep their creation time.
            /// </summary>
            internal DateTime Datetime = DateTime.Now;
        }

        internal class ErrorOnMessageModel : OnMessageModel
        {
            internal ErrorOnMessageModel(Exception exception, string destination)
            {
                this.ErrorLevel = Constant.OnMessageErrorLevel.Error;
                this.MessageTypeNumber = Constant.OnMessageType.Error;
                this.Destination = destination;
                this.Description = Constant.OnMessageDescription.Error;
                this.Value = exception.Message;
            }

            /// <summary>
            /// This overload makes Value carry the gRPC status detail instead of the exception
            /// message. Overloads are chosen by static type, so an RpcException held in an
            /// Exception variable uses the other constructor.
            /// </summary>
            internal ErrorOnMessageModel(RpcException exception, string destination)
            {
                this.ErrorLevel = Constant.OnMessageErrorLevel.Error;
                this.MessageTypeNumber = Constant.OnMessageType.Error;
                this.Destination = destination;
                this.Description = Constant.OnMessageDescription.Error;
                this.Value = exception.Status.Detail;
            }
        }

        internal class MessageIdOnMessageModel : OnMessageModel
        {
            internal MessageIdOnMessageModel(string message, string topicId)
            {
                this.ErrorLevel = Constant.OnMessageErrorLevel.Info;
                this.MessageTypeNumber = Constant.OnMessageType.MessageId;
                this.Destination = topicId;
                this.Description = Constant.OnMessageDescription.MessageID;
                this.Value = message;
            }

            internal void SetValue(string message)
            {
                this.Datetime = DateTime.Now;
                this.Value = message;
            }
        }

        internal class SubscribeOnMessageModel : OnMessageModel
        {
            internal SubscribeOnMessageModel(string message, string subscriptionId)
            {
                this.ErrorLevel = Constant.OnMessageErrorLevel.Info;
                this.MessageTypeNumber = Constant.OnMessageType.SubscribeMessage;
                this.Destination = subscriptionId;
                this.Description = Constant.OnMessageDescription.SubscribeMessage;
                this.Value = message;
            }

            internal void SetValue(string message)
            {
                this.Datetime = DateTime.Now;
                this.Value = message;
            }
        }

        /// <summary>
        /// Value holds the ID of the message that was dropped from the full receive queue, not the
        /// ID of the new message.
        /// </summary>
        internal class ExceedQueueLimitOnMessageModel : OnMessageModel
        {
            internal ExceedQueueLimitOnMessageModel(string messageId, string subscriptionId)
            {
                this.ErrorLevel = Constant.OnMessageErrorLevel.Warn;
                this.MessageTypeNumber = Constant.OnMessageType.ExceedQueueLimit;
                this.Destination = subscriptionId;
                this.Description = Constant.OnMessageDescription.ExceedQueueLimit;
                this.Value = messageId;
            }

            internal void SetValue(string message)
            {
                this.Datetime = DateTime.Now;
                this.Value = message;
            }
        }
    }
}
