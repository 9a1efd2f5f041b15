/*
 * Wraps the library publisher for one topic and reports each send to the onMessage callback.
 * PutValue starts the send and hands the same task both to the caller and to a background
 * observer. The caller can await the message ID, while the observer raises a message-ID event on
 * success or an error event on failure. One message-ID event object is reused for the topic, which
 * is why raising it is locked.
 */
using GoogleCloudPubSub.Publish;
using Grpc.Core;
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace CaoProv.Google.CloudPubSub
{
    /// <summary>
    /// 送受信（送信時）のクラス
    /// </summary>
    internal class Publisher
    {
        private readonly IPublisher _publisher;
        private readonly Model.MessageIdOnMessageModel _messageIdOnMessage;
        private readonly string _topicId;
        private readonly Action<Model.OnMessageModel> _onMessage;

        /// <summary>
        /// Publisherのコンストラクタ
        /// </summary>
        /// <param name="publisher">Google Cloud Pub/SubのTopicへの送信機能</param>
        /// <param name="variableOption">使用するVariableOption文字列</param>
        /// <param name="onMessage">ORiNEventビューワに表示する機能</param>
        public Publisher(IPublisher publisher, VariableOption variableOption, Action<Model.OnMessageModel> onMessage)
        {
            this._publisher = publisher;
            this._topicId = variableOption.TopicId;
            // Created once with an empty value; each completed send overwrites it through
            // SetValue.
            this._messageIdOnMessage = new Model.MessageIdOnMessageModel(string.Empty, this._topicId);
            this._onMessage = onMessage;
        }

        /// <summary>
        /// メッセージの送信を行う
        /// </summary>
        /// <param name="data">送信するメッセージ</param>
        /// <param name="ct">停止に使用するキャンセルトークン</param>
        /// <returns>送信結果のメッセージID</returns>
        internal Task<string> PutValue(string data, CancellationToken ct)
        {
            var sendMessage = this._publisher.PublishDataAsync(data, ct);
            // Not awaited, so PutValue returns at once. The observer's rethrow ends up only in its
            // own discarded task, while the caller sees the same fault from the returned task.
            _ = this.WriteResponseMessageAsync(sendMessage).ConfigureAwait(false);
            return sendMessage;
        }

        /// <summary>
        /// OnMessageへの送信を行う
        /// </summary>
        /// <param name="response">送信対象メッセージ</param>
        /// <returns>OnMessageへの送信内容</returns>
        private async Task<string> WriteResponseMessageAsync(Task<string> response)
        {
            try
            {
                var sendMessage = await response.ConfigureAwait(false);

                // Sends that finish together share the reused event object, so each sets and
                // raises it in turn.
                lock (this._messageIdOnMessage)
                {
                    this._messageIdOnMessage.SetValue(sendMessage);
                    this._onMessage.Invoke(this._messageIdOnMessage);
                }

                return sendMessage;
            }
            catch (RpcException ex)
            {
                // All three handlers build an error event for the topic and rethrow. The
                // RpcException handler differs only in that the event Value is the gRPC status
                // detail rather than the exception message.
                var errorMessage = new Model.ErrorOnMessageModel(ex, this._topicId);
                this._onMessage.Invoke(errorMessage);
                throw;
            }
            catch (HttpRequestException ex)
            {
                var errorMessage = new Model.ErrorOnMessageModel(ex, this._topicId);
                this._onMessage.Invoke(errorMessage);
                throw;
            }
            catch (Exception ex)
            {
                var errorMessage = new Model.ErrorOnMessageModel(ex, this._topicId);
                this._onMessage.Invoke(errorMessage);
                throw;
            }
        }
    }
}
