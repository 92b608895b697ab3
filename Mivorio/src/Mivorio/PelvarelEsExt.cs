/*
 * Extension methods on PelvarelEsManager wrap the display of rewarded ads and announcements,
 * remember the last rewarded placement, and send progress and spending figures to Tapjoy and
 * AppsFlyer. DoShowRewardedAd shows a wait dialog and mutes sound for the length of the ad,
 * restores both in the result callback, and runs the reward only on a Completed result. Each
 * rewarded success writes its placement to PlayerPrefs through SaveLastPlacement, and
 * PreLoadFirstAds reads it back to choose which ad to preload first. The tracking methods do
 * nothing unless manager.IsEventTrackable is set, and they skip silently when GetExternalService
 * returns nothing of the expected type.
 */
using Pelvarel;
using System;
using UnityEngine;

namespace Mivorio
{
    public static class PelvarelEsExt
    {
        /// <summary>
        /// PlayerPrefs key read by LoadLastPlacement and written by SaveLastPlacement, so the value
        /// lasts across sessions.
        /// </summary>
        private static string lastPlacementKey = "AdLastPlacement";

        public static void DoShowRewardedAd(this PelvarelEsManager manager, string placementName, Action onSuccessCallback)
        {
            // When G.IsEditor is true, the callback runs at once: no ad is shown, the sound is not
            // touched and no placement is saved.
            if (G.IsEditor) {
                if (onSuccessCallback != null) {
                    onSuccessCallback();
                }
                return;
            }

            // A request made while an ad is already on screen is dropped without calling the
            // callback.
            if (manager.IsAdShowingNow) {
                return;
            }

            UiManager.ShowWaitDialog();
            G.SoundManager.SetVolume("Bgm", 0f);
            // The SFX flag is saved before muting so the callback can restore the earlier state
            // instead of forcing it on; BGM volume is set back to 1 whatever it was before.
            bool orgSfxSoundDisabled = G.SoundManager.IsSfxSoundDisabled;
            G.SoundManager.IsSfxSoundDisabled = true;

            manager.ShowRewardedAd(placementName, (result) => {
                UiManager.HideWaitDialog();
                G.SoundManager.SetVolume("Bgm", 1f);
                G.SoundManager.IsSfxSoundDisabled = orgSfxSoundDisabled;

                // Only Completed grants the reward, and the placement is saved after the callback
                // runs. FailSkippedAd, FailShowingOther and None fall through every branch and
                // show no message.
                if (AdShowResult.IsRewardable(result)) {
                    if (onSuccessCallback != null) {
                        onSuccessCallback();
                    }
                    SaveLastPlacement(manager, placementName);
                } else if (result == AdShowResult.T.FailNoAvailableAd) {
                    IfMsgBox.ShowMsgBox("#sb(NoAvailableAd)", "#sb(Alert)", UiManager.ModalOption.None);
                } else if (AdShowResult.IsAdError(result)) {
                    IfMsgBox.ShowMsgBox("#sb(ShowAdFailed)", "#sb(Alert)", UiManager.ModalOption.None);
                }
            });
        }

        /// <summary>
        /// Returns the stored placement name; on the first call it stores "freegem" and returns it,
        /// so later calls always find the key.
        /// </summary>
        public static string LoadLastPlacement(this PelvarelEsManager manager)
        {
            if (PlayerPrefs.HasKey(lastPlacementKey)) {
                return PlayerPrefs.GetString(lastPlacementKey);
            }

            string lastPlacement = "freegem";
            SaveLastPlacement(manager, lastPlacement);
            return lastPlacement;
        }

        public static void SaveLastPlacement(this PelvarelEsManager manager, string placementName)
        {
            PlayerPrefs.SetString(lastPlacementKey, placementName);
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Preloads the ad for the placement that last paid out, or for "freegem" when nothing has
        /// been saved yet.
        /// </summary>
        public static void PreLoadFirstAds(this PelvarelEsManager manager)
        {
            string lastPlacementName = manager.LoadLastPlacement();
            manager.LoadFirstAdForMediation(lastPlacementName);
        }

        // TRACK
        public static void TrackEvent_Chapter(this PelvarelEsManager manager, int chapter)
        {
            // This check covers both the Tapjoy user level and the AppsFlyer chapter event that
            // follow.
            if (!manager.IsEventTrackable) {
                return;
            }

            EsTapjoy tapjoy = manager.GetExternalService("Tapjoy") as EsTapjoy;
            if (tapjoy != null) {
                tapjoy.SetUserLevel(chapter);
            }

            string inAppEventName = string.Empty;
            // Only chapters 1 to 4 and 8 have event names. Any other value, for example 5, leaves
            // the name empty, so Tapjoy still gets the level but AppsFlyer gets nothing.
            switch (chapter) {
                case 1:
                    inAppEventName = PelvarelEsInAppEvents.EventName.CHAPTER_1;
                    break;
                case 2:
                    inAppEventName = PelvarelEsInAppEvents.EventName.CHAPTER_2;
                    break;
                case 3:
                    inAppEventName = PelvarelEsInAppEvents.EventName.CHAPTER_3;
                    break;
                case 4:
                    inAppEventName = PelvarelEsInAppEvents.EventName.CHAPTER_4;
                    break;
                case 8: // test chapter
                    inAppEventName = PelvarelEsInAppEvents.EventName.CHAPTER_8;
                    break;
            }
            if (!string.IsNullOrEmpty(inAppEventName)) {
                EsAppsFlyer appsFlyer = manager.GetExternalService("AppsFlyer") as EsAppsFlyer;
                if (appsFlyer != null) {
                    appsFlyer.TrackEvent(new EsTrackEventInfo { InAppEventName = inAppEventName });
                }
            }
        }

        /// <summary>
        /// The numeric values 1 to 5 match the literal cohort indexes passed to
        /// SetTapjoyCohortVariable by TrackGemUse through TrackShopPromotionBuy.
        /// </summary>
        private enum TapjoyCohortType
        {
            GemUse = 1,
            GemAmount,
            SpecialTicketUse,
            ShopBlueprintBuy,
            ShopPromotionBuy,
        }

        /// <summary>
        /// Lower bounds are exclusive: 500 maps to "101~500", 501 to "501~1000", and 0 or any
        /// negative count to "0~100".
        /// </summary>
        public static void TrackGemUse(this PelvarelEsManager manager, long count)
        {
            string value = string.Empty;
            if (count > 1000) {
                value = "1001~";
            } else if (count > 500) {
                value = "501~1000";
            } else if (count > 100) {
                value = "101~500";
            } else {
                value = "0~100";
            }

            manager.SetTapjoyCohortVariable(1, value);
        }

        /// <summary>
        /// Lower bounds are inclusive: 29 maps to "0~29", 30 and 99 to "30~99", 100 to "100~".
        /// </summary>
        public static void TrackGemAmount(this PelvarelEsManager manager, long count)
        {
            string value = string.Empty;
            if (count >= 100) {
                value = "100~";
            } else if (count >= 30) {
                value = "30~99";
            } else {
                value = "0~29";
            }

            manager.SetTapjoyCohortVariable(2, value);
        }

        /// <summary>
        /// For example, 5 maps to "1~5", 6 to "6~10" and 51 to "51~". Zero and negative counts both
        /// give "0".
        /// </summary>
        public static void TrackSpecialTicketUse(this PelvarelEsManager manager, int count)
        {
            string value = string.Empty;
            if (count > 50) {
                value = "51~";
            } else if (count > 20) {
                value = "21~50";
            } else if (count > 10) {
                value = "11~20";
            } else if (count > 5) {
                value = "6~10";
            } else if (count > 0) {
                value = "1~5";
            } else {
                value = "0";
            }

            manager.SetTapjoyCohortVariable(3, value);
        }

        /// <summary>
        /// Counts of 3 or more collapse into "3", and anything below 1 becomes "0".
        /// </summary>
        public static void TrackShopBlueprintBuy(this PelvarelEsManager manager, int count)
        {
            string value = string.Empty;
            if (count >= 3) {
                value = "3";
            } else if (count >= 2) {
                value = "2";
            } else if (count >= 1) {
                value = "1";
            } else {
                value = "0";
            }

            manager.SetTapjoyCohortVariable(4, value);
        }

        /// <summary>
        /// Counts of 5 or more collapse into "5", and anything below 1 becomes "0".
        /// </summary>
        public static void TrackShopPromotionBuy(this PelvarelEsManager manager, int count)
        {
            string value = string.Empty;
            if (count >= 5) {
                value = "5";
            } else if (count >= 4) {
                value = "4";
            } else if (count >= 3) {
                value = "3";
            } else if (count >= 2) {
                value = "2";
            } else if (count >= 1) {
                value = "1";
            } else {
                value = "0";
            }

            manager.SetTapjoyCohortVariable(5, value);
        }

        /// <summary>
        /// Shared sink for the cohort trackers. It is gated on IsEventTrackable and ignored when
        /// the Tapjoy service is absent.
        /// </summary>
        public static void SetTapjoyCohortVariable(this PelvarelEsManager manager, int cohortIndex, string value)
        {
            if (!manager.IsEventTrackable) {
                return;
            }

            EsTapjoy tapjoy = manager.GetExternalService("Tapjoy") as EsTapjoy;
            if (tapjoy != null) {
                tapjoy.SetUserCohortVariable(cohortIndex, value);
            }
        }

        // NOTICE
        public static void DoShowAnnouncement(this PelvarelEsManager manager, string placementName, Action onSuccessCallback = null)
        {
            // Same editor shortcut as DoShowRewardedAd: the callback runs at once without an
            // announcement.
            if (G.IsEditor) {
                if (onSuccessCallback != null) {
                    onSuccessCallback();
                }
                return;
            }

            if (manager.IsAdShowingNow) {
                return;
            }

            // An unknown placement name returns without calling the callback.
            EsPlacement placement = manager.FindPlacement(placementName);
            if (placement == null) {
                return;
            }

            EsTapjoy tapjoy = manager.GetExternalService("Tapjoy") as EsTapjoy;
            if (tapjoy != null) {
                // The callback runs only on Completed. Unlike the rewarded path, there is no wait
                // dialog, sound change, message box or saved placement.
                tapjoy.ShowAnnouncement(placement, (result) => {
                    if (onSuccessCallback != null &&
                        result == AdShowResult.T.Completed)
                    {
                        onSuccessCallback();
                    }
                });
            }
        }
    }
}
