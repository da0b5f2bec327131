// Stand-in for the ElvaChat support-chat SDK for Android (ElvaChatServiceSDKAndroid), a service
// that can't be had here: each call is kept in `calls` as "method(arg1,arg2)" for the host's part
// (a test) to read; a map is written {key=value;...} and a list [a,b].
using System.Collections;
using System.Collections.Generic;

public class ElvaChatServiceSDKAndroid
{
    private static ElvaChatServiceSDKAndroid s_instance;

    public List<string> calls = new List<string>();

    public static ElvaChatServiceSDKAndroid getInstance()
    {
        if (s_instance == null)
        {
            s_instance = new ElvaChatServiceSDKAndroid();
        }
        return s_instance;
    }

    public void init(string appKey, string domain, string appId)
    {
        keep("init", appKey, domain, appId);
    }

    /// <summary>
    /// Only recorded: the SDK opens its chat window, and here nothing is shown.
    /// </summary>
    public void showElva(string playerName, string playerUid, string serverId, string playerParseId, string showConversationFlag, Dictionary<string, object> config)
    {
        keep("showElva", playerName, playerUid, serverId, playerParseId, showConversationFlag, config);
    }

    public void showFAQList(Dictionary<string, object> config)
    {
        keep("showFAQList", config);
    }

    public void showFAQSection(string sectionPublishId)
    {
        keep("showFAQSection", sectionPublishId);
    }

    public void setUserId(string userId)
    {
        keep("setUserId", userId);
    }

    public void setUserName(string userName)
    {
        keep("setUserName", userName);
    }

    public void setServerId(string serverId)
    {
        keep("setServerId", serverId);
    }

    private void keep(string method, params object[] args)
    {
        List<string> parts = new List<string>();
        foreach (object arg in args)
        {
            parts.Add(write(arg));
        }
        calls.Add(method + "(" + string.Join(",", parts) + ")");
    }

    private static string write(object value)
    {
        if (value is IDictionary<string, object>)
        {
            List<string> pairs = new List<string>();
            foreach (KeyValuePair<string, object> pair in (IDictionary<string, object>)value)
            {
                pairs.Add(pair.Key + "=" + write(pair.Value));
            }
            return "{" + string.Join(";", pairs) + "}";
        }
        if (value is IEnumerable && !(value is string))
        {
            List<string> items = new List<string>();
            foreach (object item in (IEnumerable)value)
            {
                items.Add(write(item));
            }
            return "[" + string.Join(",", items) + "]";
        }
        return value == null ? string.Empty : value.ToString();
    }
}
