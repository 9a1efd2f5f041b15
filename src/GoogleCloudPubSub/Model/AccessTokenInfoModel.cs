/*
 * Holds the token endpoint's JSON reply; its property names match the snake_case fields.
 */
namespace GoogleCloudPubSub.Model
{
	/// <summary>
	/// アクセストークン取得要求の応答結果
	/// </summary>
	internal class AccessTokenInfoModel
	{
		public string access_token { get; set; }
		public int expires_in { get; set; }
		public string scope { get; set; }
		public string token_type { get; set; }
	}
}
