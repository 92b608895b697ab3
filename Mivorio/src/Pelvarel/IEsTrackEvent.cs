
/*
 * Tracking service contract with an update hook, in-app purchase reporting and general event
 * reporting.
 */
namespace Pelvarel {
	public interface IEsTrackEvent : IExternalService {

		void OnUpdate();

		void TrackIapPurchase(string storeSpecificId, string currency, decimal price, string transactionId);

		void TrackEvent(EsTrackEventInfo info);
	}
}
