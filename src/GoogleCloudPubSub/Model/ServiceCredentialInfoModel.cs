/*
 * Wraps the service account key path as FileInfo; the file's existence is checked later, at
 * activation.
 */
using System.IO;

namespace GoogleCloudPubSub.Model
{
	/// <summary>
	/// サービス認証情報の詳細情報
	/// </summary>
	internal class ServiceCredentialInfoModel
	{
		internal FileInfo FileInfo	{ get; private set; }

		public ServiceCredentialInfoModel(string filePath)
		{
			FileInfo = new FileInfo(filePath);
		}
	}
}
