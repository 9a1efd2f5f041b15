/*
 * Names the two credential kinds, service and OAuth, as a nested enum.
 */
namespace GoogleCloudPubSub.Constants
{
	internal class Constant
	{
		internal enum CredentialType
		{
			Service,
			OAuth
		}
	}
}
