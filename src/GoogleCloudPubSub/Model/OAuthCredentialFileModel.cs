/*
 * Maps the client secrets JSON file; only its installed section is read, and the lowercase
 * property names match that file's keys.
 */
namespace GoogleCloudPubSub.Model
{
	/// <summary>
	/// OAuthのCredentialファイルを読み取るモデル
	/// </summary>
	public class OAuthCredentialFileModel
	{
		public Installed installed { get; set; }
	}

	public class Installed
	{
		public string client_id { get; set; }
		public string project_id { get; set; }
		public string auth_uri { get; set; }
		public string token_uri { get; set; }
		public string auth_provider_x509_cert_url { get; set; }
		public string client_secret { get; set; }
	}
}
