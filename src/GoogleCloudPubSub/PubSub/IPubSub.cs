using GoogleCloudPubSub.Model;
using GoogleCloudPubSub.Publish;
using GoogleCloudPubSub.Subscribe;
using System.Threading;

namespace GoogleCloudPubSub.PubSub
{
    /// <summary>
    /// Pub/Subの送受信プロセスを記述したインスタンスを使って送受信を行う
    /// </summary>
    internal interface IPubSub

    {
        #region 認証

        /// <summary>
        /// 保存されている認証情報を使って認証を行う
        /// </summary>
        /// <param name="ct">キャンセルトークン</param>
        void ActivateCredential(CancellationToken ct);

        #endregion 認証

        #region プロキシ変更

        /// <summary>
        /// HTTPプロキシを変更する（使用状態のみ）
        /// </summary>
        /// <param name="useProxy">HTTPプロキシを使用するかどうか</param>
        void SetProxy(bool useProxy);

        /// <summary>
        /// HTTPプロキシを変更する
        /// </summary>
        /// <param name="useProxy">HTTPプロキシを使用するかどうか</param>
        /// <param name="proxyUri">HTTPプロキシのURI</param>
        void SetProxy(bool useProxy, string proxyUri);

        /// <summary>
        /// HTTPプロキシを変更する
        /// </summary>
        /// <param name="proxySetting">HTTPプロキシ使用状態とURI</param>
        void SetProxy(ProxySettingModel proxySetting);

        #endregion プロキシ変更

        #region サービスオブジェクトのインスタンス作成

        /// <summary>
        /// PubSubのメッセージを送信する送信機能を登録する
        /// </summary>
        /// <param name="projectId">Google CloudPlatform上のプロジェクトID</param>
        /// <param name="topicId">送信対象Topic</param>
        IPublisher CreatePublisher(string projectId, string topicId);

        /// <summary>
        /// PubSubのメッセージを受信する受信機能を登録する
        /// </summary>
        /// <param name="projectId">Google CloudPlatform上のプロジェクトID</param>
        /// <param name="subscriptionId">受信対象Subscription</param>
        /// <param name="maxMessages">一回のPullで受信する最大メッセージ数</param>
        ISubscriber CreateSubscriber(string projectId, string subscriptionId, int maxMessages);

        #endregion サービスオブジェクトのインスタンス作成
    }
}
