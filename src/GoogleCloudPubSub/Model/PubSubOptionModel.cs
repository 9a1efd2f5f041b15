/*
 * Bundles the project id, proxy setting and credential choice that PubSubManager reads once when
 * it builds and activates its Pub/Sub operation object.
 */
namespace GoogleCloudPubSub.Model
{
	/// <summary>
	/// PubSubオブジェクト作成に必要なパラメータを格納するモデル
	/// </summary>
	internal class PubSubOptionModel
	{
		internal string ProjectId { get; private set; }
		internal ProxySettingModel ProxySetting { get; private set; }
		internal CredentialInfoModel CredentialInfo { get; private set; }

		internal PubSubOptionModel(string projectId,
			ProxySettingModel proxySetting, CredentialInfoModel credentialInfo)
		{
			ProjectId = projectId;
			ProxySetting = proxySetting;
			CredentialInfo = credentialInfo;
		}
	}
}
