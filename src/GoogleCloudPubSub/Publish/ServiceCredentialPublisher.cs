/*
 * Publishes through the Google Cloud client library's PublisherClient, which picks up application
 * default credentials when it is created. PublishDataAsync sends the text as UTF-8 bytes and
 * returns the server's message id. While the publish is pending, a background poll shuts the
 * client down if the token is cancelled.
 */
using System.Threading;
using System.Threading.Tasks;
using Google.Cloud.PubSub.V1;
using Google.Protobuf;
using GoogleCloudPubSub.Model;

namespace GoogleCloudPubSub.Publish
{
	/// <summary>
	/// サービス認証情報を使用してPublish要求を実行するクラス
	/// </summary>
	internal class ServiceCredentialPublisher : IPublisher
	{
		/// <summary>
		/// publish要求送信に使用する<see cref="PublisherClient"/>
		/// </summary>
		private readonly PublisherClient _client;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="projectId">プロジェクトID</param>
		/// <param name="topicId">トピックID</param>
		internal ServiceCredentialPublisher(string projectId, string topicId)
		{
			TopicName topicName = TopicName.FromProjectTopic(projectId, topicId);
			this._client = PublisherClient.Create(topicName);
		}

		/// <summary>
		/// Publish要求をサービスアカウントで実行する非同期操作
		/// </summary>
		/// <param name="data">要求に使用するJsonデータ</param>
		/// <param name="ct">実行を中断するか確認するためのオブジェクト</param>
		/// <returns>レスポンスから取り出したメッセージID</returns>
		public async Task<string> PublishDataAsync(string data, CancellationToken ct)
		{
			var pubsubMessage = new Google.Cloud.PubSub.V1.PubsubMessage
			{
				Data = ByteString.CopyFromUtf8(data)
			};

			var responseTask = this._client.PublishAsync(pubsubMessage);
			// The poll is not awaited and its bool result is discarded; it checks every 100 ms
			// while the publish runs. Once it shuts the client down, this instance's client stays
			// shut down for later calls.
			_ = this.CheckCancelRequestedAsync(responseTask, ct).ConfigureAwait(false);

			return await responseTask.ConfigureAwait(false);
		}

		/// <summary>
		/// PublishDataAsyncでキャンセル要求の確認を行い
		/// 要求が出されていた場合はPublishDataAsyncを中断して戻り値をtrueにする
		/// </summary>
		/// <param name="publishTask">Publish要求を実行中のタスク</param>
		/// <param name="ct">実行を中断するか確認するためのオブジェクト</param>
		/// <returns>正常にキャンセルされていたらtrue</returns>
		internal async Task<bool> CheckCancelRequestedAsync(Task<string> publishTask, CancellationToken ct)
		{
			while (!publishTask.IsCompleted)
			{
				if (ct.IsCancellationRequested)
				{
					// Shutdown uses CancellationToken.None, so the token that triggered it cannot
					// cancel it.
					await this._client.ShutdownAsync(CancellationToken.None).ConfigureAwait(false);
					return true;
				}
				else
				{
					await Task.Delay(100);
				}
			}
			return false;
		}
	}
}
