/*
 * Pairs the OAuth client secrets file, wrapped as FileInfo without any existence check, with the
 * caller's refresh token.
 */
using System.IO;

namespace GoogleCloudPubSub.Model
{
	/// <summary>
	/// OAuth認証情報の詳細情報
	/// </summary>
	internal class OAuthCredentialInfoModel
	{
		internal FileInfo FileInfo { get; private set; }
		internal string RefreshToken { get; private set; }

		public OAuthCredentialInfoModel(string filePath, string refreshToken)
		{
			FileInfo = new FileInfo(filePath);
			RefreshToken = refreshToken;
		}
	}
}
