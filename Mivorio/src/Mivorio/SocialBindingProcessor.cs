using System;
using System.Collections;
using Domain;
using Pelvarel;

namespace Mivorio
{
    /// <summary>
    /// Signs in to a social account (Google Play Games, Game Center or Facebook) and binds it to
    /// this user on the server. An account already bound to another user is not taken over: the
    /// player is told and nothing changes. GeSocialLoggedIn is raised once the account is this
    /// user's.
    /// </summary>
    public static class SocialBindingProcessor
    {
        public static IEnumerator ProcessSocialBinding(SocialBindType type)
        {
            var social = G.PelvarelSocial;
            var isFacebook = type == SocialBindType.Facebook;

            // A platform already signed in gives no login callback, so its account is used as is.
            if (!(isFacebook ? social.IsLoggedInFacebook : social.IsLoggedInGgOrGc))
            {
                var arg = new PelvarelSocial.LoginArg();
                yield return social.TryLoginSocial(isFacebook, false, arg);
                if (!arg.IsSuccess || string.IsNullOrEmpty(arg.SocialId))
                {
                    yield return IfMsgBox.ShowMsgBox(ResultCode.LoginFailed).WaitForHide();
                    yield break;
                }
            }

            var socialId = isFacebook ? social.FacebookUserId : social.UserId;
            var socialAuth = isFacebook ? social.FacebookAccessToken : string.Empty;

            UiManager.ShowWaitDialog(false);
            var checkTask = G.MainContext.SocialBinding.CheckSocialBinding(type, socialId);
            yield return checkTask.WaitHandle;
            UiManager.HideWaitDialog(false);

            if (checkTask.Exception != null)
            {
                yield return ShowError(checkTask.Exception);
                yield break;
            }

            var boundUid = checkTask.Result.Item1;
            if (boundUid != 0 && boundUid != G.Uid)
            {
                yield return IfMsgBox.ShowMsgBox(ResultCode.SocialBindingChanged).WaitForHide();
                yield break;
            }

            if (boundUid == 0)
            {
                UiManager.ShowWaitDialog(false);
                var bindTask = G.MainContext.SocialBinding.BindSocialId(G.Uid, type, socialId, socialAuth);
                yield return bindTask.WaitHandle;
                UiManager.HideWaitDialog(false);

                if (bindTask.Exception != null)
                {
                    yield return ShowError(bindTask.Exception);
                    yield break;
                }
            }

            if (type == SocialBindType.GooglePlayGame)
                G.MainContext.SocialGg = socialId;
            else if (type == SocialBindType.AppleGameCenter)
                G.MainContext.SocialGc = socialId;
            else if (type == SocialBindType.Facebook)
                G.MainContext.SocialFb = socialId;

            G.GameEventSystem.TriggerEvent(new GeSocialLoggedIn { IsFacebook = isFacebook, SocialId = socialId });
        }

        static IEnumerator ShowError(Exception exception)
        {
            var re = exception as ResultException;
            if (re != null)
                yield return IfMsgBox.ShowMsgBox(re.ResultCode).WaitForHide();
        }
    }
}
