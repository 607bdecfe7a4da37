/*
 * Defines the platform-side contract for starting, querying and stopping network detection.
 */
namespace QuaviVex.ServiceAndPermissionLib
{
	public interface INetwork
	{
		void StartDetectNetwork();

		bool IsNetworkAvailable();

		void StopDetectNetwork();
	}
}
