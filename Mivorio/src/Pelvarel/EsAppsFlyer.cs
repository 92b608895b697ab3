using System.Collections.Generic;
using UnityEngine;

namespace Pelvarel
{
    public class EsAppsFlyer : IEsTrackEvent, IExternalService
    {
        public EsAppsFlyer()
        {
        }

        public string ServiceName { get; set; }

        public void Initialize(EsInitOption initOption, ExternalServiceConfig config)
        {
            try
            {
                AppsFlyer.init(config.AppsFlyerDevKey);
            }
            catch (System.Exception e)
            {
                throw new System.Exception("AppsFlyer.init exception", e);
            }

            try
            {
                // 빌드 타입에 상관없이 플랫폼 별 id를 넣어줘야 함
                // 이 함수가 호출이 안되면 appsflyer event 대쉬보드에서 이벤트 올리는 부분이 장애남.
#if UNITY_EDITOR || UNITY_ANDROID
                AppsFlyer.setAppID(config.AppsFlyerAppId_Android);
#elif UNITY_IOS
                AppsFlyer.setAppID(config.AppsFlyerAppId_Ios);
#endif
            }
            catch (System.Exception e)
            {
                throw new System.Exception("AppsFlyer.setAppID exception", e);
            }

            try
            {
                AppsFlyer.setIsDebug(initOption.IsDebug);
            }
            catch (System.Exception e)
            {
                throw new System.Exception("AppsFlyer.setIsDebug exception", e);
            }

            try
            {
                // iOS는 서명 파일(p8)이 등록되어 있어야 디바이스 토큰을 전달해도 동작 안함
                AppsFlyer.updateServerUninstallToken(config.GooglePlay_ProjectNumber);
            }
            catch (System.Exception e)
            {
                throw new System.Exception("AppsFlyer.updateServerUninstallToken exception", e);
            }
        }

        public void SetCustomUserId(string userId)
        {
            AppsFlyer.setCustomerUserID(userId);
        }

        public void OnUpdate()
        {
        }

        // 인앱 형태로 이벤트를 날리기 때문에 인자를 IAP 형태에 맞추어 정해진 순서로 담아서 날림
        public void TrackIapPurchase(string storeSpecificId, string currency, decimal price, string transactionId)
        {
            Dictionary<string, string> eventValues = new Dictionary<string, string>();
            eventValues.Add(PelvarelEsInAppEvents.ParameterName.REVENUE, price.ToString(System.Globalization.CultureInfo.InvariantCulture));
            eventValues.Add(PelvarelEsInAppEvents.ParameterName.CONTENT_ID, storeSpecificId);
            eventValues.Add(PelvarelEsInAppEvents.ParameterName.CURRENCY, currency);
            eventValues.Add(PelvarelEsInAppEvents.ParameterName.QUANTITY, "1");
            eventValues.Add(PelvarelEsInAppEvents.ParameterName.RECEIPT_ID, transactionId);
            AppsFlyer.trackRichEvent(PelvarelEsInAppEvents.EventName.PURCHASE, eventValues);
            Debug.LogFormat("PelvarelEs: AppsFlyer TrackIapPurchase. storeSpecificId={0}, currency={1}, price={2}, transactionId={3}",
                storeSpecificId, currency, price.ToString(), transactionId);
        }

        public void TrackEvent(EsTrackEventInfo info)
        {
            // af events must match the predefined event name and parameter name
            // https://support.appsflyer.com/hc/en-us/articles/207034486-Events-API-for-developers-S2S-#application-events
            Dictionary<string, string> eventValues = new Dictionary<string, string>();
            if (!string.IsNullOrEmpty(info.ParamName0) || !string.IsNullOrEmpty(info.ParamValue0))
            {
                eventValues.Add(info.ParamName0, info.ParamValue0);
            }

            AppsFlyer.trackRichEvent(info.InAppEventName, eventValues);
        }
    }
}
