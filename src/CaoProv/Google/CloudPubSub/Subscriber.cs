/*
 * Pulls messages for one subscription on a timer and routes them to the event callback, to a
 * bounded in-memory queue, or to both, according to the receive type. PollingMessageAsync is the
 * long-running loop, and GetValue drains whatever the loop has queued. The queue holds at most
 * 10000 messages. When it is full, the oldest message is dropped with a warning event to make room
 * for the new one. The event objects for received and dropped messages are created once and
 * reused. Dispose releases the queue, so it should follow the end of polling and reading.
 */
using GoogleCloudPubSub.Model;
using GoogleCloudPubSub.Subscribe;
using Google.Apis.Auth.OAuth2.Responses;
using Grpc.Core;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace CaoProv.Google.CloudPubSub
{
    /// <summary>
    /// 送受信（受信時）のクラス
    /// </summary>
    internal class Subscriber
    {
        /// <summary>
        /// Makes Dispose idempotent, so the queue is disposed at most once.
        /// </summary>
        private bool _disposed = false;

        /// <summary>
        /// 受信データ取得に使用するコレクション
        /// </summary>
        private readonly BlockingCollection<string> _messageCollection;
        private readonly ISubscriber _subscriber;
        private readonly string _subscriptionId;
        private readonly int _pollingSpan;
        private readonly Constant.ReceiveMessageTypeEnum _receiveMessageType;
        private readonly Action<Model.OnMessageModel> _onMessage;

        private readonly Model.SubscribeOnMessageModel _subscribeOnMessage;
        private readonly Model.ExceedQueueLimitOnMessageModel _exceedOnMessage;

        /// <summary>
        /// Capacity passed to the BlockingCollection. With the default of 100 messages per pull,
        /// about 100 pulls fill it.
        /// </summary>
        private readonly int _maxQueueSize = 10000;

        /// <summary>
        /// Subscriberのコンストラクタ
        /// </summary>
        /// <param name="subscriber">このSubscriberが使用する送受信クラス（送受信のみ）</param>
        /// <param name="variableOption">使用するVariableOption文字列</param>
        /// <param name="onMessage">ORiNEventビューワに表示する機能</param>
        public Subscriber(ISubscriber subscriber, VariableOption variableOption, Action<Model.OnMessageModel> onMessage)
        {
            this._subscriber = subscriber;
            this._subscriptionId = variableOption.SubscriptionId;
            this._pollingSpan = variableOption.PollingSpan;
            this._receiveMessageType = variableOption.ReceiveMessageType;
            this._onMessage = onMessage;
            this._subscribeOnMessage = new Model.SubscribeOnMessageModel(string.Empty, this._subscriptionId);
            this._exceedOnMessage = new Model.ExceedQueueLimitOnMessageModel(string.Empty, this._subscriptionId);

            // Forms a bounded FIFO. The ConcurrentQueue makes TryTake return the oldest message,
            // and the bound makes TryAdd return false at once instead of blocking when the queue
            // is full.
            this._messageCollection = new BlockingCollection<string>(new ConcurrentQueue<string>(), this._maxQueueSize);
        }

        /// <summary>
        /// ファイナライザー
        /// 破棄されないままになっている場合呼び出される
        /// </summary>
        ~Subscriber()
        {
            // The finalizer path passes false, so the queue is not touched, since other managed
            // objects may already be finalized.
            this.Dispose(false);
        }

        /// <summary>
        /// 指定間隔で受信した情報をコレクションへ格納する
        /// </summary>
        /// <param name="ct">メッセージのポーリングループを止めるキャンセルトークン</param>
        internal async Task<bool> PollingMessageAsync(CancellationToken ct)
        {
            // When cancellation is seen, the loop still makes one more pull. A pull that ct cuts
            // short raises no event, and the Delay with ct normally ends the loop by throwing.
            bool loopFlag = true;

            while (loopFlag)
            {
                try
                {
                    if (ct.IsCancellationRequested)
                    {
                        loopFlag = false;
                    }
                    //コレクションへのメッセージの格納に使用する
                    var tmpMessageList = await this._subscriber.PullAsync(ct).ConfigureAwait(false);

                    // Example: with ReceiveType 0 (All), a pull of 3 messages queues 3 and raises
                    // 3 subscribe events. With 2 (Item), nothing is raised and the messages wait
                    // for GetValue.
                    switch (this._receiveMessageType)
                    {
                        case Constant.ReceiveMessageTypeEnum.All:
                            this.AddMessageCollection(tmpMessageList);
                            this.WriteOnMessage(tmpMessageList);
                            break;
                        case Constant.ReceiveMessageTypeEnum.OnMessage:
                            this.WriteOnMessage(tmpMessageList);
                            break;
                        case Constant.ReceiveMessageTypeEnum.Item:
                            this.AddMessageCollection(tmpMessageList);
                            break;
                    }
                }
                catch (Exception) when (ct.IsCancellationRequested)
                {
                    // A pull cut short by the token that stops polling is no error.
                    loopFlag = false;
                }
                catch (RpcException ex)
                {
                    // Service, transport, token and JSON errors from one pull are reported, and
                    // the loop goes on to the next pull after the delay. Only an exception type
                    // not listed here ends the loop by rethrowing.
                    var errorMessage = new Model.ErrorOnMessageModel(ex, this._subscriptionId);
                    this._onMessage.Invoke(errorMessage);
                }
                catch (HttpRequestException ex)
                {
                    var errorMessage = new Model.ErrorOnMessageModel(ex, this._subscriptionId);
                    this._onMessage.Invoke(errorMessage);
                }
                catch (global::Google.GoogleApiException ex)
                {
                    var errorMessage = new Model.ErrorOnMessageModel(ex, this._subscriptionId);
                    this._onMessage.Invoke(errorMessage);
                }
                catch (TokenResponseException ex)
                {
                    var errorMessage = new Model.ErrorOnMessageModel(ex, this._subscriptionId);
                    this._onMessage.Invoke(errorMessage);
                }
                catch (JsonReaderException ex)
                {
                    var errorMessage = new Model.ErrorOnMessageModel(ex, this._subscriptionId);
                    this._onMessage.Invoke(errorMessage);
                }
                catch (Exception ex)
                {
                    // Any other exception is also reported, then rethrown after the finally
                    // block's delay. This faults the returned task and stops polling.
                    var errorMessage = new Model.ErrorOnMessageModel(ex, this._subscriptionId);
                    this._onMessage.Invoke(errorMessage);
                    throw;
                }
                finally
                {
                    //指定したスパン時間（ミリ秒単位）待機する
                    await Task.Delay(this._pollingSpan, ct);
                }
            }

            // True comes back only when the flag was cleared and the last delay finished without
            // throwing. A cancel seen during that delay ends the method with the delay's
            // cancellation exception instead.
            return true;
        }

        /// <summary>
        /// コレクションに格納された情報を取得する
        /// 格納時と異なりリスト構造であることに注意する
        /// </summary>
        /// <returns>格納された受信情報を格納したリスト</returns>
        internal List<string> GetValue()
        {
            var tmpGetMessageList = new List<string>();
            // Drains until the count reads zero. TryTake can lose a race with the eviction in
            // TryTakeAndAdd, so a failed take just rechecks the count. Messages come back oldest
            // first.
            while (0 < this._messageCollection.Count)
            {
                if (this._messageCollection.TryTake(out var getMessage))
                {
                    tmpGetMessageList.Add(getMessage);
                }
            }

            return tmpGetMessageList;
        }

        /// <summary>
        /// 受信した情報をコレクションへ格納する
        /// </summary>
        /// <param name="messageList">受信した情報</param>
        private void AddMessageCollection(List<string> messageList)
        {
            foreach (var message in messageList)
            {
                //コレクションへメッセージを格納できる場合はそのまま格納する
                if (!this._messageCollection.TryAdd(message))
                {
                    //コレクションへメッセージを格納できない場合は最も古い情報を削除してから格納する
                    this.TryTakeAndAdd(message);
                }
            }
        }

        /// <summary>
        /// メッセージの格納が余剰に行われた場合に削除して格納する
        /// 上限に達しないとないと呼ばれないことに注意する
        /// </summary>
        /// <param name="message">メッセージ格納要求があった受信情報</param>
        /// <returns>受信情報を格納し終えたかどうか</returns>
        private bool TryTakeAndAdd(string message)
        {
            //空きを作成する
            // GetValue may have emptied the queue since TryAdd failed; then nothing is evicted.
            if (this._messageCollection.TryTake(out var takeData))
            {
                // The queued string is parsed by the library's PubSubMessageModel to get the ID of
                // the message being dropped, and only that ID goes into the warning event.
                var takeMessage = PubSubMessageModel.ConvertToSubscribeMessage(takeData);

                //削除通知をだす
                this._exceedOnMessage.SetValue(takeMessage.messageId);
                this._onMessage.Invoke(_exceedOnMessage);
            }

            //要求にあった受信情報を格納する
            this._messageCollection.TryAdd(message);

            // Always true, whether or not the final TryAdd succeeded; AddMessageCollection does
            // not look at the result.
            return true;
        }

        /// <summary>
        /// OnMessageへの送信を行う
        /// </summary>
        /// <param name="messageList">受信した情報</param>
        internal void WriteOnMessage(List<string> messageList)
        {
            // Raises one subscribe event per message using the shared event object, so a callback
            // sees the Value for its own message only while it runs.
            foreach (var message in messageList)
            {
                this._subscribeOnMessage.SetValue(message);
                this._onMessage.Invoke(this._subscribeOnMessage);
            }
        }

        /// <summary>
        /// Standard dispose pattern: after an explicit dispose, finalization is suppressed so the
        /// finalizer does not run a second, redundant Dispose.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// リソースを破棄する
        /// </summary>
        /// <param name="disposing">明示的に解放するかどうか</param>
        protected virtual void Dispose(bool disposing)
        {
            if (this._disposed) return;

            if (disposing)
            {
                // The queue can be disposed only on the explicit path. After this, queue calls
                // from the polling loop or GetValue would throw ObjectDisposedException.
                this._messageCollection?.Dispose();
            }

            this._disposed = true;
        }
    }
}
