/*
 * Publishes one message per call to a Pub/Sub topic over the REST API, using an OAuth bearer
 * token. Each PublishDataAsync call takes a token from the shared OAuthCredential, which reuses it
 * within its caching window. It then Base64-encodes the UTF-8 text into the request body, posts it
 * to the topic's publish URL and returns the message ids from the reply, joined by commas. The
 * HttpClient is built on a handler shared with the object that created this publisher, so proxy
 * settings on that handler apply here.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using GoogleCloudPubSub.Credential;
using GoogleCloudPubSub.Model;
using Newtonsoft.Json;

namespace GoogleCloudPubSub.Publish
{
	/// <summary>
	/// OAuth認証情報を使用したpublish要求を実行する
	/// </summary>
	internal class OAuthCredentialPublisher : IPublisher, IDisposable
	{
		/// <summary>
		/// クラスが破棄されたことを表す値
		/// </summary>
		private bool _disposed;

		/// <summary>
		/// OAuth認証情報
		/// </summary>
		private readonly OAuthCredential _oauthCredential;
		/// <summary>
		/// Http要求送信に使用する<see cref="HttpClient"/>
		/// </summary>
		private readonly HttpClient _httpClient;

		/// <summary>
		/// Publish要求送信先のURL文字列
		/// </summary>
		private readonly string _url;
		/// <summary>
		/// jsonシリアライズ時に使用する<see cref="JsonSerializerSettings"/>
		/// </summary>
		private readonly JsonSerializerSettings _jsonSerializerSettings;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="projectId">プロジェクトID</param>
		/// <param name="topicId">トピックID</param>
		/// <param name="oauthCredential">OAuth認証の認証情報</param>
		/// <param name="httpClientHandler"><see cref="HttpClient"/>構築用の<see cref="HttpClientHandler"/></param>
		internal OAuthCredentialPublisher(string projectId, string topicId, OAuthCredential oauthCredential,
			HttpClientHandler httpClientHandler)
		{
			this._oauthCredential = oauthCredential;
			this._httpClient = new HttpClient(httpClientHandler);
			this._url = "https://pubsub.googleapis.com/v1/projects/" + projectId + "/topics/" + topicId + ":publish";
			// Ignoring nulls keeps unset fields such as attributes and messageId out of the
			// request body.
			this._jsonSerializerSettings = new JsonSerializerSettings
			{
				NullValueHandling = NullValueHandling.Ignore
			};
		}

		/// <summary>
		/// デストラクタ
		/// </summary>
		~OAuthCredentialPublisher()
		{
			this.Dispose(false);
		}

		/// <summary>
		/// publish要求をOAuth認証情報で実行する非同期操作
		/// </summary>
		/// <param name="data">要求に使用するJsonデータ</param>
		/// <param name="ct">実行を中断するか確認するためのオブジェクト</param>
		/// <returns>レスポンスから取り出したメッセージID</returns>
		public async Task<string> PublishDataAsync(string data, CancellationToken ct)
		{
			//OAuthのアクセストークンを取得する
			string accessToken = await this._oauthCredential.GetAccessTokenAsync(ct).ConfigureAwait(false);
			string value = "Bearer " + accessToken;

			//要求用json文字列を作成
			var convertedMessage = new PublishMessageModel
			{
				messages = new PubsubMessage
				{
					data = Convert.ToBase64String(Encoding.UTF8.GetBytes(data))
				}
			};
			// With nulls ignored, data "hi" serializes to {"messages":{"data":"aGk="}}.
			string requestJson = JsonConvert.SerializeObject(convertedMessage, this._jsonSerializerSettings);

			//要求ごとのヘッダーにOAuth認証情報を設定
			var request = new HttpRequestMessage(HttpMethod.Post, this._url);
			// The header is set on this request only, which leaves the client's default headers
			// untouched.
			request.Headers.Add("Authorization", value);
			request.Content = new StringContent(requestJson, Encoding.UTF8, @"application/json");
			HttpResponseMessage response = await this._httpClient.SendAsync(request, ct).ConfigureAwait(false);
			// A non-success status throws HttpRequestException before the body is read.
			response.EnsureSuccessStatusCode();

			//要求送信。結果文字列（json形式）からmessageIdを取り出して返す
			string responseText = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
			var jsonFormattedMessages = JsonConvert.DeserializeObject<PublishResponseModel>(responseText);
			// For a reply with ids "1" and "2" the result is "1,2".
			return string.Join(",", jsonFormattedMessages.messageIds);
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

			// Managed cleanup runs only on an explicit Dispose, not from the finalizer.
			if (disposing)
				this._httpClient?.Dispose();

			this._disposed = true;
		}
	}
}
