/*
 * Pulls messages from a Pub/Sub subscription over the REST API with an OAuth bearer token and
 * acknowledges them straight away. Each PullAsync call clears two lists held by the instance and
 * posts a pull request. It decodes each message's Base64 data to text, stores the message as a
 * JSON string along with its ack id, then sends one acknowledge request covering all of them. The
 * returned list is the instance's own field and is cleared on the next call, so callers who keep
 * results must copy them first.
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

namespace GoogleCloudPubSub.Subscribe
{
	/// <summary>
	/// OAuth認証情報を使用したpull要求を実行するクラス
	/// </summary>
	internal class OAuthCredentialSubscriber : ISubscriber, IDisposable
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
		/// Pull要求送信先のURL文字列
		/// </summary>
		private readonly string _pullUrl;
		/// <summary>
		/// <see cref="PostPullRequestAsync"/>で送信する要求本文のjson文字列
		/// </summary>
		private readonly string _pullRequestJson;

		/// <summary>
		/// Ack要求送信先のURL文字列
		/// </summary>
		private readonly string _ackUrl;
		/// <summary>
		/// jsonシリアライズ時に使用する<see cref="JsonSerializerSettings"/>
		/// </summary>
		private readonly JsonSerializerSettings _jsonSerializerSettings;

		/// <summary>
		/// サブスクライブメッセージのリストを保持する<see cref="List{T}"/>
		/// </summary>
		private readonly List<string> _receivedMessageList;
		/// <summary>
		/// 確認応答メッセージのリストを保持する<see cref="List{T}"/>
		/// </summary>
		private readonly List<string> _ackIdList;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="projectId">プロジェクトID</param>
		/// <param name="subscriptionId">サブスクリプションID</param>
		/// <param name="oauthCredential">OAuth認証の認証情報</param>
		/// <param name="httpClientHandler"><see cref="HttpClient"/>構築用の<see cref="HttpClientHandler"/></param>
		/// <param name="maxMessages">PullAsyncの戻り値に含まれる最大メッセージ数</param>
		internal OAuthCredentialSubscriber(string projectId, string subscriptionId, OAuthCredential oauthCredential,
			HttpClientHandler httpClientHandler, int maxMessages)
		{
			this._oauthCredential = oauthCredential;
			this._httpClient = new HttpClient(httpClientHandler);

			this._pullUrl = "https://pubsub.googleapis.com/v1/projects/" + projectId + "/subscriptions/" +
			                subscriptionId + ":pull";
			// Built once; maxMessages 10 gives the body {"maxMessages":10}.
			this._pullRequestJson = "{\"maxMessages\":" + maxMessages + "}";

			this._ackUrl = "https://pubsub.googleapis.com/v1/projects/" + projectId + "/subscriptions/" +
			               subscriptionId + ":acknowledge";
			// Nulls are dropped, so a message without attributes or an ordering key is stored
			// without those fields.
			this._jsonSerializerSettings = new JsonSerializerSettings
			{
				NullValueHandling = NullValueHandling.Ignore
			};

			this._receivedMessageList = new List<string>();
			this._ackIdList = new List<string>();
		}

		/// <summary>
		/// デストラクタ
		/// </summary>
		~OAuthCredentialSubscriber()
		{
			this.Dispose(false);
		}

		/// <summary>
		/// プル配信方式のメッセージを受信する非同期操作
		/// </summary>
		/// <param name="ct">実行を中断するか確認するためのオブジェクト</param>
		/// <returns>厳密には<see cref="List{String}"/>、要素はJson形式の文字列</returns>
		public async Task<List<string>> PullAsync(CancellationToken ct)
		{
			//受信したメッセージリストをクリア
			this._receivedMessageList.Clear();

			//確認応答メッセージリストをクリア
			this._ackIdList.Clear();

			//pull要求送信
			string response = await this.PostPullRequestAsync(ct).ConfigureAwait(false);
			SubscribeMessageModel subscribeMessages = JsonConvert.DeserializeObject<SubscribeMessageModel>(response);

			// A reply without receivedMessages leaves the array null; the early return then hands
			// back the just-cleared, empty list and sends no acknowledge.
			if (subscribeMessages.receivedMessages == null)
				return this._receivedMessageList;

			foreach (var message in subscribeMessages.receivedMessages)
			{
				//メッセージデータ部をデコードしてjson文字列に変換する
				var convertedMessage = PubSubMessageModel.ConvertToString(message.message);
				// For example, data "aGk=" is stored as "hi" inside the serialized message, and
				// the ackId is kept separately for the acknowledge.
				this._receivedMessageList.Add(JsonConvert.SerializeObject(convertedMessage, this._jsonSerializerSettings));
				this._ackIdList.Add(message.ackId);
			}

			// Messages are acknowledged before they are returned. If the acknowledge throws, the
			// exception propagates and the messages are not returned, but they stay unacknowledged
			// and can be delivered again.
			if (0 < this._ackIdList.Count)
				await this.PostAckRequestAsync(this._ackIdList, ct).ConfigureAwait(false);

			return this._receivedMessageList;
		}

		/// <summary>
		/// OAuth認証情報を使用したpull要求を送信する非同期操作
		/// <br />CaoProv.Google.CloudPubSubの外部からは使用できない
		/// </summary>
		/// <param name="ct">実行を中断するか確認するためのオブジェクト</param>
		/// <returns>メッセージのリスト</returns>
		internal async Task<string> PostPullRequestAsync(CancellationToken ct)
		{
			//OAuthのアクセストークンを取得する
			string accessToken = await this._oauthCredential.GetAccessTokenAsync(ct).ConfigureAwait(false);
			string value = "Bearer " + accessToken;	//ここが重要

			//ヘッダーにOAuth認証情報を設定
			this._httpClient.DefaultRequestHeaders.Remove("Authorization");
			// The header goes on the client's defaults and is removed first, so repeated pulls do
			// not stack values. PostAckRequestAsync sends no header of its own and depends on this
			// one, so it must run after a pull.
			this._httpClient.DefaultRequestHeaders.Add("Authorization", value);

			//pullを実行して結果を返す
			var pullContent = new StringContent(this._pullRequestJson, Encoding.UTF8, @"application/json");
			HttpResponseMessage response = await this._httpClient.PostAsync(this._pullUrl, pullContent, ct).ConfigureAwait(false);
			// A non-success status throws HttpRequestException before the body is read, and
			// PullAsync then stops before any list is filled.
			response.EnsureSuccessStatusCode();
			string responseText = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

			return responseText;
		}

		/// <summary>
		/// OAuth認証情報を使用したAck要求を送信する非同期操作
		/// <br />CaoProv.Google.CloudPubSubの外部からは使用できない
		/// </summary>
		/// <param name="ackIdList">Ack ID リスト</param>
		/// <param name="ct">実行を中断するか確認するためのオブジェクト</param>
		/// <returns>僅かなレスポンスの文字列</returns>
		internal async Task<string> PostAckRequestAsync(List<string> ackIdList, CancellationToken ct)
		{
			// Builds the JSON array by hand: ids a and b give {"ackIds":["a","b"]}. PullAsync
			// calls this only with a non-empty list; an empty one would yield [""].
			string ackIds = string.Join("\",\"", ackIdList);
			var ackContent = new StringContent("{\"ackIds\":[\"" + ackIds + "\"]}", Encoding.UTF8, @"application/json");

			HttpResponseMessage response = await this._httpClient.PostAsync(this._ackUrl, ackContent, ct).ConfigureAwait(false);
			response.EnsureSuccessStatusCode();
			string responseText = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

			return responseText;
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
