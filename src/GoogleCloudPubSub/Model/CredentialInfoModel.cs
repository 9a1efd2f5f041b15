/*
 * Carries one credential choice. Each constructor records the kind and fills only the matching
 * detail property, leaving the other null, so consumers switch on CredentialType to find the
 * details.
 */
using static CaoProv.Google.CloudPubSub.Constant;

namespace GoogleCloudPubSub.Model
{
	/// <summary>
	/// 認証情報の詳細情報
	/// </summary>
	internal class CredentialInfoModel
	{
		internal CredentialTypeEnum CredentialType { get; private set; }
		internal ServiceCredentialInfoModel ServiceCredentialInfo { get; private set; }
		internal OAuthCredentialInfoModel OAuthCredentialInfo { get; private set; }

		internal CredentialInfoModel(ServiceCredentialInfoModel serviceCredentialInfo)
		{
			CredentialType = CredentialTypeEnum.ServiceCredential;
			ServiceCredentialInfo = serviceCredentialInfo;
		}

		internal CredentialInfoModel(OAuthCredentialInfoModel oAuthCredentialInfo)
		{
			CredentialType = CredentialTypeEnum.OAuthCredential;
			OAuthCredentialInfo = oAuthCredentialInfo;
		}
	}
}
