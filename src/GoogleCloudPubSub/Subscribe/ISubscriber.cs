using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace GoogleCloudPubSub.Subscribe
{
    /// <summary>
    /// Google CloudPubSubのメッセージを受信するインスタンスに共通な機能を記述したインスタンスを使って受信を行う
    /// </summary>
    internal interface ISubscriber
    {
        #region 受信

        /// <summary>
        /// メッセージの受信を行う
        /// </summary>
        /// <param name="ct">キャンセルトークン</param>
        Task<List<string>> PullAsync(CancellationToken ct);

        #endregion 受信
    }
}
