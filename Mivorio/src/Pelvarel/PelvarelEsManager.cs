/*
 * Reads a JSON service config from Resources at Start and creates each listed external service by
 * type name. It sorts the instances into ad services and event-tracking services. A rewarded ad is
 * shown for one placement at a time by a coroutine that tries the ad services in config order. For
 * each try it waits frame by frame until the service's callback writes the shared result field,
 * and moves to the next service only when a failure came back quickly. Tracking calls go to every
 * tracking service, gated by the release flag from Initialize. Initialize must run before Start,
 * because Start reads that flag into the services' debug option.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Pelvarel
{

public class PelvarelEsManager : MonoBehaviour
{
    /// <summary>
    /// Resource path, without extension, of the TextAsset that holds the JSON config.
    /// </summary>
    private static string    _configPath                        = "ExternalServiceConfig";

    private ExternalServiceConfig _externalServiceConfig;
    private bool _isRelease;
    private List<IExternalService> _externalServiceList         = new List<IExternalService>();
    private List<IEsAds> _esAdsList                             = new List<IEsAds>();
    private List<IEsTrackEvent> _esTrackEventList               = new List<IEsTrackEvent>();
    private EsPlacement _currentPlacement;
    /// <summary>
    /// Written by OnInternalShowRewardedAds and polled by ProcessRewardedAd; None means the current
    /// service has not answered yet.
    /// </summary>
    private AdShowResult.T _currentAdShowResult;

    /// <summary>
    /// Ads count as available only when the config parsed and has a placement list.
    /// </summary>
    public bool IsAdAvailable { get { return (_externalServiceConfig != null && _externalServiceConfig.PlacementList != null); } }
    public bool IsAdShowingNow { get { return _currentPlacement != null; } }

    public bool IsUseEventTrack { get; set; }
    /// <summary>
    /// Tracking needs a parsed config, a release build and the IsUseEventTrack switch all at once.
    /// </summary>
    public bool IsEventTrackable { get { return _externalServiceConfig != null && _isRelease && IsUseEventTrack; } }

    /// <summary>
    /// When a service attempt fails within this many seconds, the next ad service is tried; a
    /// slower failure ends the whole attempt.
    /// </summary>
    private static float _esIgnoreTime                          = 2.0f;
    /// <summary>
    /// Seconds after which a rewarded ad that has not produced a result is abandoned.
    /// </summary>
    private static float _adForceStopTime                       = 60.0f;

    private void Start()
    {
        LoadExternalServiceConfig();
        InitExternalService();
    }

    public void Initialize(bool isRelease)
    {
        _isRelease = isRelease;
    }

    private void LoadExternalServiceConfig()
    {
        var config = Resources.Load(_configPath) as TextAsset;
        _externalServiceConfig = JsonUtility.FromJson<ExternalServiceConfig>(config.text);
        if (_externalServiceConfig == null)
        {
            Debug.LogWarning("PelvarelEs: ExternalServiceConfig is not exist. Ads cannot be shown.");
        }
    }

    private void InitExternalService()
    {
        if ( _externalServiceConfig == null )
        {
            return;
        }
        // IsDebug is fixed here from _isRelease, so Initialize has to be called before Start for
        // release builds to turn debug off.
        var option = new EsInitOption()
        {
            Parent      = gameObject,
            IsDebug     = !_isRelease,
        };
        foreach ( string serviceName in _externalServiceConfig.ExternalServiceList )
        {
            // Service classes are found by naming convention: the name "Admob" resolves to type
            // Pelvarel.EsAdmob. A name with no matching type is logged and skipped.
            var tExs = Type.GetType("Pelvarel.Es" + serviceName);
            if ( tExs == null )
            {
                Debug.LogErrorFormat("PelvarelEs: ExternalService Type is not exist. name={0}", serviceName);
                continue;
            }

            var exsObj = Activator.CreateInstance(tExs);
            // A created object that does not implement IExternalService ends up as null here, so
            // the type checks below are false and it goes into no list.
            var exs = exsObj as IExternalService;
            if ( exs != null )
            {
                exs.ServiceName = serviceName;
                exs.Initialize( option, _externalServiceConfig );
                _externalServiceList.Add(exs);
            }
            // A service may implement both IEsAds and IEsTrackEvent and then sits in both lists.
            // Config order sets the order in which rewarded ads are tried.
            if ( exs is IEsAds )
            {
                _esAdsList.Add( (IEsAds)exs );
            }
            if ( exs is IEsTrackEvent )
            {
                _esTrackEventList.Add( (IEsTrackEvent)exs );
            }
        }
    }

    private void Update()
    {
        // Only tracking services get a per-frame OnUpdate.
        _esTrackEventList.ForEach((es) =>
        {
            es.OnUpdate();
        });
    }

    public EsPlacement FindPlacement(string placementName)
    {
        if (!IsAdAvailable)
        {
            return null;
        }
        // Returns the first placement with that name, or null.
        var p = Array.Find(_externalServiceConfig.PlacementList, (x) =>
        {
            return (x.Name == placementName);
        });
        return p;
    }

    public void SetUserId(string userId)
    {
        if (!IsEventTrackable)
        {
            return;
        }
        // Sends the user id to every created service, not only tracking ones, but only while
        // tracking is allowed.
        _externalServiceList.ForEach((es) =>
        {
            es.SetCustomUserId(userId);
        });
    }

    public IExternalService GetExternalService(string serviceName)
    {
        // Matches against the name as written in the config, such as "Admob", and returns null if
        // none matches.
        var service = _externalServiceList.Find((es) =>
        {
            return (es.ServiceName == serviceName);
        });
        return service;
    }

    public void ShowInterstitialAd(string placementName, Action<AdShowResult.T> resultCallback)
    {

    }

    public void LoadFirstAdForMediation(string placementName)
    {
        if (!IsAdAvailable)
        {
            Debug.LogWarning("PelvarelEs: ad is not available");
            return;
        }

        var p = FindPlacement(placementName);
        if (p == null)
        {
            Debug.LogWarningFormat("PelvarelEs: placement is not exist. name={0}", placementName);
            return;
        }

        // Preloading goes only to the service registered under the name "Admob"; other ad services
        // are not asked.
        var eAdmob = GetExternalService("Admob") as EsAdmob;
        if (eAdmob == null)
        {
            Debug.LogWarning("PelvarelEs: admob instance is not exist.");
            return;
        }
        eAdmob.PreloadRewardedAd(p);
    }

    /// <summary>
    /// Each early failure is reported through the callback at once and the method returns. Only a
    /// found placement starts the coroutine, whose callback comes in a later frame.
    /// </summary>
    public void ShowRewardedAd(string placementName, Action<AdShowResult.T> resultCallback)
    {
        if (!IsAdAvailable)
        {
            Debug.LogWarningFormat("PelvarelEs: ad is not available. try={0}", placementName);
            if ( resultCallback != null )
            {
                resultCallback.Invoke( AdShowResult.T.Fail );
            }
            return;
        }
        if (IsAdShowingNow)
        {
            Debug.LogWarningFormat("PelvarelEs: showing other placement. cur={0}, try={1}", _currentPlacement.Name, placementName);
            if ( resultCallback != null )
            {
                resultCallback.Invoke( AdShowResult.T.FailShowingOther );
            }
            return;
        }

        var p = FindPlacement(placementName);
        if (p == null)
        {
            Debug.LogWarningFormat("PelvarelEs: placement is not exist. name={0}", placementName);
            if ( resultCallback != null )
            {
                resultCallback.Invoke( AdShowResult.T.Fail );
            }
            return;
        }

        StartCoroutine( ProcessRewardedAd(p, resultCallback) );
    }

    private IEnumerator ProcessRewardedAd(EsPlacement placement, Action<AdShowResult.T> resultCallback)
    {
        // From here until the end of the coroutine, IsAdShowingNow is true and other
        // ShowRewardedAd calls get FailShowingOther.
        _currentPlacement = placement;
        var isTryShowAd = false;
        foreach (var es in _esAdsList)
        {
            // Services without a loaded ad for this placement are skipped without counting as a
            // try.
            if (!es.IsRewardedAdAvailable(placement))
            {
                continue;
            }

            isTryShowAd = true;
            // The result is reset before each try, so the wait loop ends only on this service's
            // answer or on the timeout.
            _currentAdShowResult    = AdShowResult.T.None;
            var startTime           = DateTime.UtcNow;
            es.ShowRewardedAd(placement, OnInternalShowRewardedAds);

            // If the service answers during ShowRewardedAd itself, this loop never runs; otherwise
            // it checks once per frame.
            while (_currentAdShowResult == AdShowResult.T.None)
            {
                if (IsForceStopToShowPlacement(startTime))
                {
                    Debug.LogErrorFormat("PelvarelEs: The Ad time is too long. placement={0}, service={1}", _currentPlacement.Name, es.ServiceName);
                    _currentAdShowResult = AdShowResult.T.FailAdTimeTooLong;
                    break;
                }
                yield return null;
            }
            // Example: service A reports no ad after 0.5 s, which is under 2.0, so B is tried
            // next. If A had failed after 5 s, the loop would stop and report A's failure. Any
            // other result, success included, stops at once. If the last service fails quickly,
            // its failure is the one reported.
            if ( _currentAdShowResult == AdShowResult.T.FailNoAvailableAd
              || AdShowResult.IsAdError(_currentAdShowResult) )
            {
                var elapsed = (DateTime.UtcNow - startTime).TotalSeconds;
                if (elapsed < _esIgnoreTime)
                {
                    continue;
                }
                break;
            }
            else
            {
                break;
            }
        }
        // No service had an ad loaded, so nothing was shown.
        if ( !isTryShowAd )
        {
            _currentAdShowResult = AdShowResult.T.FailNoAvailableAd;
        }
        if ( resultCallback != null )
        {
            resultCallback.Invoke(_currentAdShowResult);
        }
        // These are cleared only after the callback, so a callback that calls ShowRewardedAd again
        // still sees an ad showing.
        _currentPlacement = null;
        _currentAdShowResult = AdShowResult.T.None;
    }

    /// <summary>
    /// Passed to each service as its result callback; writing the shared field is what ends the
    /// wait loop.
    /// </summary>
    private void OnInternalShowRewardedAds(AdShowResult.T result)
    {
        _currentAdShowResult = result;
    }

    private bool IsForceStopToShowPlacement(DateTime startTime)
    {
        // The check is strictly greater than 60 seconds, measured in UTC wall time.
        var elapsedTime = (DateTime.UtcNow - startTime).TotalSeconds;
        if (elapsedTime > _adForceStopTime)
        {
            return true;
        }
        return false;
    }

    // Event Track
    public void TrackIapPurchase(string storeSpecificId, string currency, decimal price, string transactionId)
    {
        if (!IsEventTrackable)
        {
            return;
        }
        // Forwarded to each tracking service in config order.
        _esTrackEventList.ForEach((es) =>
        {
            es.TrackIapPurchase(storeSpecificId, currency, price, transactionId);
        });
    }

    public void TrackEvent(EsTrackEventInfo info)
    {
        if (!IsEventTrackable)
        {
            return;
        }
        // Same gate and order as TrackIapPurchase.
        _esTrackEventList.ForEach((es) =>
        {
            es.TrackEvent(info);
        });
    }

}

}
