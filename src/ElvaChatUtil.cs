/*
 * Wraps the Android customer-service chat SDK in static calls. It reads domain, key and platform
 * from the SETTING section of ConfigFileParser, starts the SDK once, and opens chat, FAQ list or
 * FAQ section screens. Player details are packed into a string-keyed map for these screens. The
 * shared isInit flag links the calls: showCS and showFAQSection start the SDK lazily, showFAQ
 * calls the SDK without that check, and login forwards identity only after a successful start.
 */
using UnityEngine;
using System.Collections.Generic;

public class ElvaChatUtil
{
    /// <summary>
    /// Becomes true only after the SDK init call returns, so a skipped start leaves it false.
    /// </summary>
    private static bool isInit = false;

    public static void init()
    {
        if (isInit)
        {
            return;
        }
        string domain = ConfigFileParser.Instance.getValue("SETTING", "CONFIG_OF_HS_DOMAIN");
        string key = ConfigFileParser.Instance.getValue("SETTING", "CONFIG_OF_HS_KEY");
        string platform = ConfigFileParser.Instance.getValue("SETTING", "CONFIG_OF_HS_PLATFROM");
        // With an empty domain the flag stays false, so each later showCS or showFAQSection call
        // re-reads the config and returns here again.
        if (string.IsNullOrEmpty(domain))//not support
        {
            return;
        }
        ElvaChatServiceSDKAndroid.getInstance().init(key, domain, platform);
        isInit = true;
    }

    /// <summary>
    /// Sends account, deviceId and level as map entries, and VIP level and server id as tags.
    /// </summary>
    public static void showCS(string account, string deviceId, string roleName, string roleId, string serverId, string vipLevel, string level)
    {
        if (!isInit)
        {
            init();
        }
        Dictionary<string, object> extraParamMap = new Dictionary<string, object>();
        extraParamMap.Add("account", account);
        extraParamMap.Add("deviceId", deviceId);
        extraParamMap.Add("level", level);
        // For example, vipLevel "3" and serverId "12" give the tags ["vip3", "12"], stored under
        // "hs-tags".
        List<string> tags = new List<string>();
        tags.Add("vip" + vipLevel);
        tags.Add(serverId);
        extraParamMap.Add("hs-tags", tags);
        ElvaChatServiceSDKAndroid.getInstance().showElva(roleName, roleId, serverId, string.Empty, "1", extraParamMap);
    }

    /// <summary>
    /// Overload for a player with no role yet: the three identity arguments are empty and only
    /// deviceId goes in the map.
    /// </summary>
    public static void showCS(string deviceId)
    {
        if (!isInit)
        {
            init();
        }
        Dictionary<string, object> extraParamMap = new Dictionary<string, object>();
        extraParamMap.Add("deviceId", deviceId);
        ElvaChatServiceSDKAndroid.getInstance().showElva(string.Empty, string.Empty, string.Empty, string.Empty, "1", extraParamMap);
    }

    /// <summary>
    /// Builds the same map as the full showCS but calls the SDK without checking isInit first.
    /// </summary>
    public static void showFAQ(string account, string deviceId, string roleName, string roleId, string serverId, string vipLevel, string level)
    {
        Dictionary<string, object> extraParamMap = new Dictionary<string, object>();
        extraParamMap.Add("account", account);
        extraParamMap.Add("deviceId", deviceId);
        extraParamMap.Add("level", level);
        List<string> tags = new List<string>();
        tags.Add("vip" + vipLevel);
        tags.Add(serverId);
        extraParamMap.Add("hs-tags", tags);
        ElvaChatServiceSDKAndroid.getInstance().showFAQList(extraParamMap);
    }

    public static void showFAQ(string deviceId)
    {
        Dictionary<string, object> extraParamMap = new Dictionary<string, object>();
        extraParamMap.Add("deviceId", deviceId);
        ElvaChatServiceSDKAndroid.getInstance().showFAQList(extraParamMap);
    }

    public static void showFAQSection(string faqId)
    {
        if (!isInit)
        {
            init();
        }
        ElvaChatServiceSDKAndroid.getInstance().showFAQSection(faqId);
    }

    /// <summary>
    /// Calls made before a successful start are dropped, not queued.
    /// </summary>
    public static void login(string roleid, string rolename, string serverid)
    {
        if (isInit)
        {
            ElvaChatServiceSDKAndroid.getInstance().setUserId(roleid);
            ElvaChatServiceSDKAndroid.getInstance().setUserName(rolename);
            ElvaChatServiceSDKAndroid.getInstance().setServerId(serverid);
        }
    }

    public static bool IsInit()
    {
        return isInit;
    }
}
