using System;
using System.Net;
using System.Threading;
using GoogleCloudPubSub.Credential;
using GoogleCloudPubSub.Model;
using GoogleCloudPubSub.Publish;
using GoogleCloudPubSub.Subscribe;

namespace GoogleCloudPubSub.PubSub
{
	/// <summary>
	/// サービス認証情報を使用してPubSubコマンドを操作するクラス
	/// </summary>
	internal class PubSubWithServiceCredential : IPubSub
	{
		/// <summary>
		/// 環境変数のプロキシに関するメンバ名
		/// </summary>
		private const string EnvironmentVariableProxy = "HTTPS_PROXY";
		/// <summary>
		/// プロキシ設定で使用するデフォルトのURI
		/// </summary>
		private const string GooglePubSubUri = "https://pubsub.googleapis.com/v1/";

		/// <summary>
		/// Credentialファイル情報を保持するオブジェクト
		/// </summary>
		private readonly ServiceCredential _credential;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		internal PubSubWithServiceCredential(ServiceCredentialInfoModel credentialInfo)
		{
			this._credential = new ServiceCredential(credentialInfo);
		}

		/// <summary>
		/// サービス認証情報が有効か確認する
		/// </summary>
		/// <param name="ct">実行を中断するか確認するためのオブジェクト</param>
		public void ActivateCredential(CancellationToken ct)
		{
			this._credential.Activate(ct);
		}

		/// <summary>
		/// Proxyのセットアップを行う
		/// </summary>
		/// <param name="useProxy">プロキシを使用するか</param>
		public void SetProxy(bool useProxy)
		{
			this.SetProxy(useProxy, string.Empty);
		}

		/// <summary>
		/// Proxyのセットアップを行う
		/// このメソッドを利用しない場合、環境変数から利用可能かを判断する
		/// </summary>
		/// <param name="useProxy">プロキシを使用するか</param>
		/// <param name="proxyUri">使用するプロキシのURI</param>
		public void SetProxy(bool useProxy, string proxyUri)
		{
			// When the proxy is off, nothing is changed; an HTTPS_PROXY value set earlier stays in
			// place.
			if (!useProxy)
				return;

			if (string.IsNullOrWhiteSpace(proxyUri))
			{
				//コードによるプロキシ設定
				var webProxy = WebRequest.GetSystemWebProxy();
				// The system proxy is looked up for the Pub/Sub endpoint.
				var googleApiUri = new Uri(GooglePubSubUri);
				// When no system proxy applies, GetProxy would return the target URI itself.
				if (webProxy.IsBypassed(googleApiUri))
					return;
				proxyUri = webProxy.GetProxy(googleApiUri).AbsoluteUri;
			}

			//WebRequestの環境変数の上書き
			Environment.SetEnvironmentVariable(EnvironmentVariableProxy, proxyUri, EnvironmentVariableTarget.Process);
		}

		/// <summary>
		/// Proxyのセットアップを行う
		/// </summary>
		/// <param name="proxySetting"></param>
		public void SetProxy(ProxySettingModel proxySetting)
		{
			this.SetProxy(proxySetting.UseProxy, proxySetting.ProxyUri);
		}


		/// <summary>
		/// サービス認証情報に基づいてpublish要求を実行するクラスを作成する
		/// </summary>
		/// <param name="projectId">プロジェクトID</param>
		/// <param name="topicId">トピックID</param>
		/// <returns><see cref="ServiceCredentialPublisher"/></returns>
		public IPublisher CreatePublisher(string projectId, string topicId)
		{
			//プロジェクトとトピック情報を持ったpublisherオブジェクトを返す
			return new ServiceCredentialPublisher(projectId, topicId);
		}

		/// <summary>
		/// サービス認証情報に基づいてpull要求を実行するクラスを作成する
		/// </summary>
		/// <param name="projectId">プロジェクトID</param>
		/// <param name="subscriptionId">サブスクリプションID</param>
		/// <param name="maxMessages">PullAsyncの戻り値に含まれる最大メッセージ数</param>
		/// <returns><see cref="ServiceCredentialSubscriber"/></returns>
		public ISubscriber CreateSubscriber(string projectId, string subscriptionId, int maxMessages)
		{
			//プロジェクトとサブスクリプション情報を持ったsubscriberオブジェクトを返す
			return new ServiceCredentialSubscriber(projectId, subscriptionId, maxMessages);
		}
	}
}
