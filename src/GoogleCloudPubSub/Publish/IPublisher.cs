using System.Threading;
using System.Threading.Tasks;

namespace GoogleCloudPubSub.Publish
{
    /// <summary>
    /// Google CloudPubSubのメッセージを送信するインスタンスに共通な機能を記述したインスタンスを使って送信を行う
    /// </summary>
    internal interface IPublisher
    {
        #region 送信

        /// <summary>
        /// メッセージの送信を行う
        /// </summary>
        /// <param name="data">送信するメッセージ</param>
        /// <param name="ct">キャンセルトークン</param>
        Task<string> PublishDataAsync(string data, CancellationToken ct);

        #endregion 送信
    }
}
