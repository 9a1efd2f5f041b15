/*
 * Defines the JSON shapes for Pub/Sub publish and pull over REST, with property names matching the
 * wire fields, plus helpers that turn pulled messages into these shapes. A library pull response
 * is converted by writing it out as JSON text and reading that back into Receivedmessage objects.
 * ConvertToString then replaces a message's Base64 data with its UTF-8 text in place.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Google.Protobuf.Collections;
using Newtonsoft.Json;

namespace GoogleCloudPubSub.Model
{
	/// <summary>
	/// publish要求に使用する引数
	/// </summary>
	public class PublishMessageModel
	{
		public PubsubMessage messages { get; set; }
	}

	/// <summary>
	/// subscribe要求に使用する引数
	/// </summary>
	public class SubscribeMessageModel
	{
		public Receivedmessage[] receivedMessages { get; set; }
	}

	public class Receivedmessage
	{
		public string ackId { get; set; }
		public PubsubMessage message { get; set; }
	}

	/// <summary>
	/// pubsubに関するメッセージ情報を格納するモデル
	/// </summary>
	public class PubsubMessage
	{
		public string data { get; set; }
		public Dictionary<string,string> attributes { get; set; }
		public string messageId { get; set; }
		public string publishTime { get; set; }
		public string orderingKey { get; set; }
	}

	/// <summary>
	/// Publish要求の応答結果
	/// </summary>
	public class PublishResponseModel
	{
		public string[] messageIds { get; set; }
	}

	/// <summary>
	/// PubsubMessageに関するデータ処理情報を格納するモデル
	/// </summary>
	internal class PubSubMessageModel
	{
		/// <summary>
		/// 指定されたパラメータをPubsubMessage形式に変換する
		/// </summary>
		/// <param name="receivedMessages">Subscribe要求の応答結果</param>
		/// <returns><see cref="List{T}"/></returns>
		internal static List<Receivedmessage> ConvertToSubscribeMessages(RepeatedField<Google.Cloud.PubSub.V1.ReceivedMessage> receivedMessages)
		{
			// RepeatedField.ToString writes the protobuf JSON form: an array with camelCase field
			// names such as ackId, data bytes as Base64 and publishTime as a timestamp string.
			// That is why the classes above read it directly.
			var jsonString = receivedMessages.ToString();

			return JsonConvert.DeserializeObject<List<Receivedmessage>>(jsonString);
		}

		internal static List<Receivedmessage> ConvertToSubscribeMessagesWithReader(RepeatedField<Google.Cloud.PubSub.V1.ReceivedMessage> receivedMessages)
		{
			List<Receivedmessage> messages;

			//JsonTextReaderのusing解放が必要！
			using (var reader = new JsonTextReader(new StringReader(receivedMessages.ToString())))
			{
				var serializer = new JsonSerializer();
				messages = serializer.Deserialize<List<Receivedmessage>>(reader);
			}

			return messages;
		}

		internal static PubsubMessage ConvertToSubscribeMessage(string stringMessage)
		{
			return JsonConvert.DeserializeObject<PubsubMessage>(stringMessage);
		}

		/// <summary>
		/// Base64でエンコードされている文字列をデコードして格納した<see cref="PubsubMessage"/>を取得する
		/// </summary>
		/// <param name="pubsubMessage">Base64でデータ部がエンコードされている<see cref="PubsubMessage"/></param>
		/// <returns>Base64でデータ部がデコードされている<see cref="PubsubMessage"/></returns>
		internal static PubsubMessage ConvertToString(PubsubMessage pubsubMessage)
		{
			// Modifies and returns the same instance; for example, data "aGk=" becomes "hi". A
			// null data makes Convert.FromBase64String throw ArgumentNullException, and text that
			// is not Base64 throws FormatException.
			pubsubMessage.data = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(pubsubMessage.data));

			return pubsubMessage;
		}
	}
}
