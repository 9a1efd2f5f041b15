/*
 * Builds the Pub/Sub operation object for one project from the supplied options and hands out
 * publishers and subscribers bound to that project. The constructor picks the implementation from
 * the credential kind, applies the proxy setting and then activates the credential, so a missing
 * credentials file throws during construction. Each Create call passes the stored project id
 * through to the chosen implementation.
 */
using System;
using System.Threading;
using static CaoProv.Google.CloudPubSub.Constant;
using GoogleCloudPubSub.Model;
using GoogleCloudPubSub.Publish;
using GoogleCloudPubSub.Subscribe;

namespace GoogleCloudPubSub.PubSub
{
	/// <summary>
	/// プロジェクト情報を保持しPubsSubオブジェクトを操作するためのクラス
	/// </summary>
	internal class PubSubManager
	{
		/// <summary>
		/// プロジェクトID
		/// </summary>
		internal string _projectId;
		/// <summary>
		/// PubSub操作クラス
		/// </summary>
		internal IPubSub _pubSub;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="option">PubSub操作クラス構築に必要なオプション情報</param>
		/// <param name="ct">実行を中断するか確認するためのオブジェクト</param>
		internal PubSubManager(PubSubOptionModel option, CancellationToken ct)
		{
			this._projectId = option.ProjectId;
			this._pubSub = this.GetPubSub(option.CredentialInfo);
			// Proxy and credential setup both happen here, so the process environment variables
			// they set are in place before any Create call builds a client.
			this._pubSub.SetProxy(option.ProxySetting);
			this._pubSub.ActivateCredential(ct);
		}

		/// <summary>
		/// CAOから渡された認証情報を使用して認証情報操作クラスを作成する
		/// </summary>
		/// <param name="credentialInfo">認証情報</param>
		/// <returns>PubSub操作クラス</returns>
		private IPubSub GetPubSub(CredentialInfoModel credentialInfo)
		{
			switch (credentialInfo.CredentialType)
			{
				case CredentialTypeEnum.ServiceCredential:
					return new PubSubWithServiceCredential(credentialInfo.ServiceCredentialInfo);
				case CredentialTypeEnum.OAuthCredential:
					return new PubSubWithOAuthCredential(credentialInfo.OAuthCredentialInfo);
				default:
					// Any value other than the two handled kinds stops construction with
					// InvalidOperationException.
					throw new InvalidOperationException();
			}
		}

		/// <summary>
		/// Pubコマンドを操作するインスタンスを作成する
		/// </summary>
		/// <param name="topicId">トピックID</param>
		/// <returns>Pubコマンドを操作するインスタンス<see cref="IPublisher"/></returns>
		internal IPublisher CreatePublisher(string topicId)
		{
			return this._pubSub.CreatePublisher(this._projectId, topicId);
		}

		/// <summary>
		/// Subコマンドを操作するインスタンスを作成する
		/// </summary>
		/// <param name="subscriptionId">サブスクリプションID</param>
		/// <param name="maxMessage">PullAsyncの戻り値に含まれる最大メッセージ数</param>
		/// <returns>Subコマンドを操作するインスタンス<see cref="ISubscriber"/></returns>
		internal ISubscriber CreateSubscriber(string subscriptionId, int maxMessage)
		{
			return this._pubSub.CreateSubscriber(this._projectId, subscriptionId, maxMessage);
		}
	}
}
