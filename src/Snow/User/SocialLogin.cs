/*
 * Wraps Google Play Games sign-in through Unity's Social API, along with the leaderboard,
 * achievement and score calls. Init activates the platform. It then either shows a blocking update
 * prompt, when UserDataManager reports the app version is too old, or hands the OnCompleteLogin
 * subscribers to CommonApiHandler and signs in. The sign-in result, checked against the stored
 * social id, the first-login check and the previous login type, decides whether CommonApiHandler
 * prepares a session or maps a guest account. The leaderboard and achievement calls sign in first
 * when needed and re-run themselves by name afterwards.
 */
using System;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using PaperPlaneTools;
using Snow.User;
using Snow.Utils;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace Snow.User
{
    public class SocialLogin : Singleton<SocialLogin>
    {
        public delegate void OnCompleted(bool success);
        public event OnCompleted OnCompleteLogin;

        protected override void Awake()
        {
            base.Awake();
            DontDestroyOnLoad(gameObject);
        }

        public void Init()
        {
            PlayGamesPlatform.DebugLogEnabled = true;
            PlayGamesPlatform.Activate();

            if (UserDataManager.Instance.isEnforceUpdate())
            {
                updatePopup();
            }
            else
            {
                // Assignment replaces whatever delegate CommonApiHandler held with the event's
                // current invocation list. Handlers added to OnCompleteLogin later are not passed
                // on.
                CommonApiHandler.onCompleteLogin = OnCompleteLogin;
                LogIn(null);
            }
        }

        public void Unsubscribe(OnCompleted OnCompleteLogin)
        {
            CommonApiHandler.onCompleteLogin -= OnCompleteLogin;
        }

        public void updatePopup()
        {
            // The dialog cannot be cancelled on Android, and dismissing it kills the process. The
            // user can only open the update link or leave the app.
            new Alert(null, UserDataManager.Instance.getUpdateMessage())
                .SetPositiveButton("OK", () => UnityEngine.Application.OpenURL(UserDataManager.Instance.getUpdateLink()))
                .SetOnDismiss(() => System.Diagnostics.Process.GetCurrentProcess().Kill())
                .AddOptions(new AlertAndroidOptions() { Cancelable = false })
                .Show();
        }

        private void LogIn(string callbackMethod)
        {
            // For a returning user, CommonApiHandler.Begin is called before authentication starts,
            // whatever its outcome.
            if (!UserDataManager.Instance.isFirstLogin())
            {
                CommonApiHandler.Begin();
            }

            Social.localUser.Authenticate(success =>
            {
                if (success)
                {
                    UnityEngine.Debug.Log(Social.localUser.id + ", " + Social.localUser.userName);

                    // This is read before UpdateLoginType(1) overwrites it, so the branches below
                    // can tell whether the previous session was a guest (0, LoginType.NONE).
                    int currentLoginType = UserDataManager.Instance.getCurrentLoginType();

                    UserDataManager.Instance.UpdateLoginType(1);

                    // A social id that differs from the stored one means a new or changed account.
                    // Its id and name are saved and login is recorded as false before prepare is
                    // called.
                    if (!Social.localUser.id.Equals(UserDataManager.Instance._userData.socialId))
                    {
                        //로그인 정보 or이름 없음, 로그인 성공
                        UserDataManager.Instance.UpdateSocialId(Social.localUser.id);
                        UserDataManager.Instance.UpdateName(Social.localUser.userName);
                        UserDataManager.Instance.UpdateLogin(false);
                        CommonApiHandler.prepare();
                    }
                    else if (UserDataManager.Instance.isFirstLogin())
                    {
                        //로그인 성공
                        UserDataManager.Instance.UpdateLogin(false);
                        CommonApiHandler.prepare();
                    }
                    else
                    {
                        // The account is already known and this is not a first login. Only a
                        // previous guest session (type 0) calls LoginMapping; other types make no
                        // further call.
                        if (currentLoginType == 0)
                        {
                            CommonApiHandler.LoginMapping();
                        }
                    }

                    // Invoke with zero delay re-runs the named method (ShowLeaderBoard or
                    // ShowAchievements), which now passes its authentication check.
                    if (callbackMethod != null)
                        Invoke(callbackMethod, 0);
                }
                else
                {
                    //최초 로그인 실패 게스트 로그인
                    if (UserDataManager.Instance.isFirstLogin())
                    {
                        // A failed sign-in still lets a first-time user continue, through prepare.
                        // A returning user gets no further call here beyond the earlier Begin.
                        UserDataManager.Instance.UpdateLogin(false);
                        CommonApiHandler.prepare();
                    }
                }
            });
        }

        public void ShowLeaderBoard()
        {
            if (!Social.localUser.authenticated)
            {
                // On iPhone no sign-in is retried and an error dialog is shown instead. On other
                // platforms, sign-in is retried with this method's name as the callback.
                if (Application.platform == RuntimePlatform.IPhonePlayer)
                {
                    ShowGameCenterError();
                }
                else
                {
                    LogIn("ShowLeaderBoard");
                }
                return;
            }

            // This is reached only when the local user is already authenticated.
            Social.ShowLeaderboardUI();
        }

        private void ShowGameCenterError()
        {
            new Alert(null, LocalizationManager.instance.GetLocalizedValue("GameCenterError"))
                .SetPositiveButton("OK", () =>
                {
                })
                .SetOnDismiss(() =>
                {
                })
                .AddOptions(new AlertAndroidOptions()
                {
                    Cancelable = true
                })
                .Show();
        }

        public void ShowAchievements()
        {
            if (!Social.localUser.authenticated)
            {
                if (Application.platform == RuntimePlatform.IPhonePlayer)
                {
                    ShowGameCenterError();
                }
                else
                {
                    LogIn("ShowAchievements");
                }
                return;
            }

            Social.ShowAchievementsUI();
        }

        public void ReportProgress(string achievementId)
        {
            // Passing 100f reports the achievement as fully complete. The callback's result is not
            // acted on.
            Social.ReportProgress(achievementId, 100f, (success) =>
            {
                if (success)
                {
                }
                else
                {
                }
            });
        }

        public void ReportScore(long score)
        {
            var LBId = "YOUR_LEADERBOARD_ID";
            // The score goes to the board named by LBId. The success flag is received but nothing
            // is done with it.
            Social.ReportScore(score, LBId, (success) =>
            {
                if (success)
                {
                }
                else
                {
                }
            });
        }

        public void LogOut()
        {
            // Only the Play Games session ends. The stored social id, name and login type stay in
            // ObscuredPrefs.
            PlayGamesPlatform.Instance.SignOut();
        }
    }
}
