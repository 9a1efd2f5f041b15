using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using GoogleCloudPubSub.Credential;
using GoogleCloudPubSub.Model;
using GoogleCloudPubSub.Publish;
using GoogleCloudPubSub.Subscribe;

namespace GoogleCloudPubSub.PubSub
{
	/// <summary>
	/// OAuth認証情報を使用してPubSubコマンドを操作するクラス
	/// </summary>
	internal class PubSubWithOAuthCredential : IPubSub, IDisposable
	{
		/// <summary>
		/// 環境変数のプロキシに関するメンバ名
		/// </summary>
		private const string EnvironmentVariableProxy = "HTTPS_PROXY";
		/// <summary>
		/// プロキシ設定で使用するデフォルトのURI
		/// </summary>
		private const string GoogleApiUri = "https://www.googleapis.com/auth/cloud-platform";

		/// <summary>
		/// Pull要求時の<see cref="HttpClient"/>構築に使用する<see cref="HttpClientHandler"/>
		/// </summary>
		private readonly HttpClientHandler _httpClientHandler;
		/// <summary>
		/// Credentialファイル情報を保持するオブジェクト
		/// </summary>
		private readonly OAuthCredential _credential;

		/// <summary>
		/// クラスが破棄されたことを表す値
		/// </summary>
		private bool _disposed;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="credentialInfo">認証情報</param>
		internal PubSubWithOAuthCredential(OAuthCredentialInfoModel credentialInfo)
		{
			// One handler is shared by the token client, every publisher and every subscriber, so
			// proxy settings apply to all of them.
			this._httpClientHandler = new HttpClientHandler();
			// The credential gets the same handler, so token requests also use the proxy.
			this._credential = new OAuthCredential(credentialInfo, this._httpClientHandler);
		}

		/// <summary>
		/// デストラクタ
		/// </summary>
		~PubSubWithOAuthCredential()
		{
			this.Dispose(false);
		}

		/// <summary>
		/// OAuth認証情報が有効か確認する
		/// </summary>
		/// <param name="ct">実行を中断するか確認するためのオブジェクト</param>
		public void ActivateCredential(CancellationToken ct)
		{
			this._credential.Activate(ct);
		}

		/// <summary>
		/// Proxyのセットアップを行う（プロキシ設定参照）
		/// </summary>
		/// <param name="useProxy">プロキシを使用するか</param>
		public void SetProxy(bool useProxy)
		{
			this.SetProxy(useProxy, string.Empty);
		}

		/// <summary>
		/// Proxyのセットアップを行う（プロキシ設定参照）
		/// このメソッドを利用しない場合、環境変数から利用可能かを判断する
		/// </summary>
		/// <param name="useProxy">プロキシを使用するか</param>
		/// <param name="proxyUri">使用するプロキシのURI</param>
		public void SetProxy(bool useProxy, string proxyUri)
		{
			// UseProxy is assigned even when false, so disabling the proxy takes effect on this
			// handler.
			this._httpClientHandler.UseProxy = useProxy;
			if (!useProxy)
				return;

			// An empty or whitespace URI falls back to the system proxy for the scope URL.
			if (string.IsNullOrWhiteSpace(proxyUri))
			{
				//コードによるプロキシ設定
				var webProxy = WebRequest.GetSystemWebProxy();
				var googleApiUri = new Uri(GoogleApiUri);
				// When no system proxy applies, GetProxy would return the target URI itself, so the
				// handler is left to its default proxy instead.
				if (webProxy.IsBypassed(googleApiUri))
					return;
				proxyUri = webProxy.GetProxy(googleApiUri).AbsoluteUri;
			}

			//WebRequestのプロキシ情報の上書き
			this._httpClientHandler.Proxy = new WebProxy(proxyUri);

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
		/// OAuth認証情報に基づいてpublish要求を実行するクラスを作成する
		/// </summary>
		/// <param name="projectId">プロジェクトID</param>
		/// <param name="topicId">トピックID</param>
		/// <returns><see cref="IPublisher"/></returns>
		public IPublisher CreatePublisher(string projectId, string topicId)
		{
			//プロジェクトとトピック情報を持ったpublisherオブジェクトを返す
			return new OAuthCredentialPublisher(projectId, topicId, this._credential, this._httpClientHandler);
		}

		/// <summary>
		/// OAuth認証情報に基づいてpull要求を実行するクラスを作成する
		/// </summary>
		/// <param name="projectId">プロジェクトID</param>
		/// <param name="subscriptionId">サブスクリプションID</param>
		/// <param name="maxMessages">PullAsyncの戻り値に含まれる最大メッセージ数</param>
		/// <returns><see cref="ISubscriber"/></returns>
		public ISubscriber CreateSubscriber(string projectId, string subscriptionId, int maxMessages)
		{
			//プロジェクトとサブスクリプション情報を持ったsubscriberオブジェクトを返す
			return new OAuthCredentialSubscriber(projectId, subscriptionId, this._credential, this._httpClientHandler, maxMessages);
		}

		/// <summary>
		/// リソースの破棄を行う
		/// </summary>
		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// リソースの破棄を行う
		/// </summary>
		/// <param name="disposing">マネージオブジェクトを破棄するか</param>
		protected virtual void Dispose(bool disposing)
		{
			if (this._disposed)
				return;

			if (disposing)
				this._httpClientHandler?.Dispose();

			this._disposed = true;
		}
	}
}
