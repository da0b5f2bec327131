/*
 * Lazy singleton around the Facebook Unity SDK. The private constructor swaps the default app id
 * for a configured one. Every public operation first checks facebookOpen, which turns Facebook off
 * for the three Alvenix channel types. When off, each operation returns a neutral result or does
 * nothing: callbacks get an empty string or false, or just run. Login chains a read-permission
 * login with a Graph request and reports the user as "uid#name". Resuming the app re-runs initFB,
 * which calls ActivateApp once the SDK is set up.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Facebook.Unity;
public class FacebookHelper
{
    /// <summary>
    /// Static default; it is replaced by a non-empty config value only when instance is first read,
    /// so earlier reads see this default.
    /// </summary>
    public static string FaceBookId = "YOUR_FACEBOOK_APP_ID";

    private static FacebookHelper m_instance;
    /// <summary>
    /// Created on first access, which also triggers the config lookup in the constructor.
    /// </summary>
    public static FacebookHelper instance
    {
        get
        {
            if (m_instance == null)
            {
                m_instance = new FacebookHelper();
            }
            return m_instance;
        }
    }

    private FacebookHelper()
    {
        
        string ConfigId = ConfigFileParser.Instance.getValue("SETTING", "CONFIG_OF_FACEBOOK_APP_ID");
        if (!string.IsNullOrEmpty(ConfigId))
        {
            FaceBookId = ConfigId;
        }
    }
    /// <summary>
    /// 是否开启
    /// </summary>
    /// <returns></returns>
    public static bool facebookOpen()
    {
        // Facebook is off for the three Alvenix channels and on for every other channel type.
        return PlatformManager.Instance.curPlatform.channelType != PlatformChannelType.IOS_Alvenix && PlatformManager.Instance.curPlatform.channelType != PlatformChannelType.Android_Alvenix && PlatformManager.Instance.curPlatform.channelType != PlatformChannelType.Android_Alvenix_YYB;
    }

    /// <summary>
    /// When Facebook is off or already set up, cb runs at once; otherwise it is handed to FB.Init
    /// and runs when SDK setup completes.
    /// </summary>
    public void initFB(Action cb = null)
    {
        if (!facebookOpen())
        {
            if (cb != null)
            {
                cb();
            }
            return;
        }
        if (FB.IsInitialized)
        {
            FB.ActivateApp();
            if (cb != null)
            {
                cb();
            }
        }
        else
        {
            FB.Init(FaceBookId, cb);
        }
    }

    /// <summary>
    /// pauseStatus false means the app came back to the foreground; the call passes no callback.
    /// </summary>
    public void OnApplicationPause(bool pauseStatus)
    {
        if (!facebookOpen())
        {
            return;
        }
        // Check the pauseStatus to see if we are in the foreground
        // or background
        if (!pauseStatus)
        {
            //app resume
			initFB();
        }
    }

    public void login(Action<string> loginComplete)
    {
        if (!facebookOpen())
        {
            if (loginComplete != null)
            {
                loginComplete(string.Empty);
            }
            return;
        }
        // Only the public profile permission is requested, which is enough for the id and name
        // read below.
        var perms = new List<string>() { "public_profile" };
        FB.LogInWithReadPermissions(perms, delegate(ILoginResult loginResult)
        {
            if (FB.IsLoggedIn)
            {
                // The token is captured here, so the uid comes from the login and not from the
                // Graph response.
                AccessToken aToken = AccessToken.CurrentAccessToken;
                //请求用户信息
                FB.API("me?fileds=name", HttpMethod.GET, delegate(IGraphResult apiResult)
                {
                    string uid = aToken.UserId;
                    // The name stays "unknown" when the Graph request reports an error. For
                    // example, uid "123" and name "Ann" produce "123#Ann".
                    string name = "unknown";
                    if (string.IsNullOrEmpty(apiResult.Error))
                    {
                        Facebook.Unity.Utilities.TryGetValue<string>(apiResult.ResultDictionary, "name", out name);
                    }
                    if (loginComplete != null)
                    {
                        loginComplete(uid + "#" + name);
                    }
                }
                );//end of graph call
            }
            else
            {
                // A cancelled or failed login reports an empty string, the same as the
                // Facebook-off case.
                if (loginComplete != null)
                {
                    loginComplete(string.Empty);
                }
            }
        }
                        );
    }

    public void logout()
    {
        if (!facebookOpen())
        {
            return;
        }
        FB.LogOut();
    }

    public void appEvent(string log)
    {
        if (!facebookOpen())
        {
            return;
        }
        FB.LogAppEvent(log);
    }

    public void payEvent(float money)
    {
        if (!facebookOpen())
        {
            return;
        }
        // The amount is always logged in US dollars.
        FB.LogPurchase(money, "USD");
    }

    public void shareLink(string url, string title, string content, string imgUrl, Action<bool> result)
    {
        if (!facebookOpen())
        {
            if (result != null)
            {
                result(false);
            }
            return;
        }
        // The image is optional; an empty imgUrl passes a null Uri to ShareLink.
        Uri imgU = null;
        if (!string.IsNullOrEmpty(imgUrl))
        {
            imgU = new Uri(imgUrl);
        }
        FB.ShareLink(new Uri(url), title, content, imgU, delegate(IShareResult shareResult)
        {
            // Cancel and error are checked first, so any other outcome counts as success, whether
            // or not a post id came back.
            if (shareResult.Cancelled || !string.IsNullOrEmpty(shareResult.Error))
            {
                if (result != null)
                {
                    result(false);
                }
            }
            else if (!string.IsNullOrEmpty(shareResult.PostId))
            {
                if (result != null)
                {
                    result(true);
                }
            }
            else
            {
                if (result != null)
                {
                    result(true);
                }
                // Share succeeded without postID
            }
        }
                   );
    }
}
