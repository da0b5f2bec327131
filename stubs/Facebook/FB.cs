// Stand-in for the Facebook SDK for Unity (Facebook.Unity), a sign-in service that can't be had
// here. Plain: nobody is logged in and a share is cancelled, unless the host's part (a test) sets
// an account (accountId, accountName, graphError) or a share outcome (shareResult). Every call
// is kept in `events` for that part to read.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Facebook.Unity
{
    public enum HttpMethod
    {
        /// <summary>
        /// Only GET is declared here; Facebook.Unity's HttpMethod also has POST and DELETE.
        /// </summary>
        GET,
    }

    public interface ILoginResult
    {
    }

    public interface IGraphResult
    {
        string Error { get; }
        IDictionary<string, object> ResultDictionary { get; }
    }

    public interface IShareResult
    {
        bool Cancelled { get; }
        string Error { get; }
        string PostId { get; }
    }

    /// <summary>What a login, Graph request or share answers.</summary>
    public class Result : ILoginResult, IGraphResult, IShareResult
    {
        public bool Cancelled { get; set; }
        public string Error { get; set; }
        public string PostId { get; set; }
        public IDictionary<string, object> ResultDictionary { get; set; }
    }

    public class AccessToken
    {
        public static AccessToken CurrentAccessToken;

        public AccessToken(string userId)
        {
            UserId = userId;
        }

        public string UserId { get; private set; }
    }

    public static class FB
    {
        public static List<string> events = new List<string>();
        public static string accountId;
        public static string accountName;
        public static string graphError;
        public static IShareResult shareResult = new Result { Cancelled = true };

        private static bool s_initialized;

        public static bool IsInitialized
        {
            get { return s_initialized; }
        }

        public static bool IsLoggedIn
        {
            get { return AccessToken.CurrentAccessToken != null; }
        }

        public static void Init(string id, Action onInitComplete)
        {
            events.Add("Init(" + id + ")");
            s_initialized = true;
            if (onInitComplete != null)
            {
                onInitComplete();
            }
        }

        public static void ActivateApp()
        {
            events.Add("ActivateApp()");
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions, Action<ILoginResult> callback)
        {
            events.Add("LogInWithReadPermissions(" + string.Join(",", permissions) + ")");
            // No login screen is shown: the callback runs before this method returns, cancelled
            // unless accountId is set, while Facebook's SDK answers only after the user leaves its
            // login dialog.
            if (accountId != null)
            {
                AccessToken.CurrentAccessToken = new AccessToken(accountId);
            }
            callback(new Result { Cancelled = accountId == null });
        }

        public static void API(string query, HttpMethod method, Action<IGraphResult> callback)
        {
            events.Add("API(" + query + "," + method + ")");
            Result result = new Result { Error = graphError, ResultDictionary = new Dictionary<string, object>() };
            // The query and method are ignored, so any request answers the id and name of the
            // logged-in account, while Facebook's Graph API answers the fields the query names.
            if (graphError == null && IsLoggedIn)
            {
                result.ResultDictionary["id"] = AccessToken.CurrentAccessToken.UserId;
                result.ResultDictionary["name"] = accountName;
            }
            callback(result);
        }

        public static void LogOut()
        {
            events.Add("LogOut()");
            AccessToken.CurrentAccessToken = null;
        }

        public static void LogAppEvent(string logEvent)
        {
            events.Add("LogAppEvent(" + logEvent + ")");
        }

        public static void LogPurchase(float logPurchase, string currency)
        {
            events.Add("LogPurchase(" + logPurchase.ToString(CultureInfo.InvariantCulture) + "," + currency + ")");
        }

        public static void ShareLink(Uri contentURL, string contentTitle, string contentDescription, Uri photoURL, Action<IShareResult> callback)
        {
            events.Add("ShareLink(" + contentURL + "," + contentTitle + "," + contentDescription + "," + photoURL + ")");
            callback(shareResult);
        }
    }

    public static class Utilities
    {
        public static bool TryGetValue<T>(IDictionary<string, object> dictionary, string key, out T value)
        {
            object found;
            if (dictionary != null && dictionary.TryGetValue(key, out found) && found is T)
            {
                value = (T)found;
                return true;
            }
            value = default(T);
            return false;
        }
    }
}
