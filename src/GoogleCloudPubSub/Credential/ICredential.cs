using System.Threading;

namespace GoogleCloudPubSub.Credential
{
    /// <summary>
    /// 認証プロセスを記述したインスタンスを使って認証を行う
    /// </summary>
    internal interface ICredential
    {
        #region 認証プロセス

        /// <summary>
        /// 保存されている認証情報を使って認証を行う
        /// </summary>
        /// <param name="ct">キャンセルトークン</param>
        void Activate(CancellationToken ct);

        #endregion 認証プロセス
    }
}
