/*
 * Pulls messages from a Pub/Sub subscription with the client library's SubscriberServiceApiClient,
 * which is created from application default credentials, and acknowledges them in the same call.
 * The pull request, holding the subscription name and message limit, is built once and reused on
 * every PullAsync. Replies are turned into the REST-shaped models through their JSON text, and
 * each message's data is decoded to UTF-8 text and stored as a JSON string. All ack ids go out in
 * one acknowledge call before the instance's own result list is returned; that list is cleared on
 * the next call.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Google.Cloud.PubSub.V1;
using GoogleCloudPubSub.Model;
using Newtonsoft.Json;

namespace GoogleCloudPubSub.Subscribe
{
	/// <summary>
	/// サービス認証情報を使用してPull要求を実行するクラス
	/// </summary>
	internal class ServiceCredentialSubscriber : ISubscriber
	{
		/// <summary>
		/// プロジェクトIDとサブスクリプションIDを保持する<see cref="SubscriptionName"/>
		/// </summary>
		private readonly SubscriptionName _subscriptionName;
		/// <summary>
		/// pull要求送信に使用する<see cref="SubscriberServiceApiClient"/>
		/// </summary>
		private readonly SubscriberServiceApiClient _client;
		/// <summary>
		/// pull要求送信時に使用する<see cref="PullRequest"/>
		/// </summary>
		private readonly PullRequest _request;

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
		/// <param name="maxMessages">PullAsyncの戻り値に含まれる最大メッセージ数</param>
		internal ServiceCredentialSubscriber(string projectId, string subscriptionId, int maxMessages)
		{
			//メンバ初期化
			this._client = SubscriberServiceApiClient.Create();
			this._subscriptionName = SubscriptionName.FromProjectSubscription(projectId, subscriptionId);
			this._request = new PullRequest
			{
				SubscriptionAsSubscriptionName = this._subscriptionName,
				MaxMessages = maxMessages
			};
			this._jsonSerializerSettings = new JsonSerializerSettings
			{
				NullValueHandling = NullValueHandling.Ignore
			};

			this._receivedMessageList = new List<string>();
			this._ackIdList = new List<string>();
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

			var response = await this._client.PullAsync(this._request, ct).ConfigureAwait(false);

			// The conversion goes through protobuf JSON, where data bytes appear as Base64, so
			// ConvertToString below decodes them the same way as the REST path. No messages gives
			// an empty array and an empty result.
			var subscribeMessages = PubSubMessageModel.ConvertToSubscribeMessages(response.ReceivedMessages);
			foreach (var message in subscribeMessages)
			{
				//メッセージデータ部をデコードしてjson文字列に変換する
				var convertedMessage = PubSubMessageModel.ConvertToString(message.message);
				this._receivedMessageList.Add(JsonConvert.SerializeObject(convertedMessage, this._jsonSerializerSettings));
				this._ackIdList.Add(message.ackId);
			}

			// The acknowledge runs before returning; if it throws, the messages are not returned
			// and stay unacknowledged.
			if (0 < this._ackIdList.Count)
				await this._client.AcknowledgeAsync(this._subscriptionName, this._ackIdList, ct).ConfigureAwait(false);

			return this._receivedMessageList;
		}
	}
}
