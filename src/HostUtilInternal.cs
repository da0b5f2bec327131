/*
 * Rotates the host of a URL through groups of alternative hosts read from the HOST config entries.
 * parserHost must run first to fill the shared table. fetchUrl then returns the URL with its host
 * replaced by the host after the current one in that group, wrapping round at the end.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public sealed class HostUtilInternal
{
    private static Dictionary<string, List<string>> hostDict = new Dictionary<string, List<string>>();

    public static void parserHost()
    {
        string[] allValues = ConfigFileParser.Instance.getAll("HOST");
        if (allValues != null)
        {
            hostDict.Clear();
            foreach (string value in allValues)
            {
                // The first comma-separated item is both the dictionary key and the group's first
                // host. A repeated key makes Add throw.
                string[] hosts = value.Split(',');
                string baseHost = hosts[0];
                List<string> list = new List<string>();
                for (int i = 0; i < hosts.Length; i++)
                {
                    list.Add(hosts[i]);
                }

                hostDict.Add(baseHost, list);
            }
        }
    }

    public static string fetchUrl(string oriUrl, string curUrl)
    {
        Uri oriUri = new Uri(oriUrl);
        Uri currentUri = new Uri(curUrl);
        string oriHost = oriUri.Host;
        string curHost = currentUri.Host;
        string urlStr = oriUrl;

        if (hostDict.ContainsKey(oriHost))
        {
            List<string> hostList = hostDict[oriHost];
            int index = -1;
            for (var i = 0; i < hostList.Count; i++)
            {
                if (hostList[i].Equals(curHost))
                {
                    index = i;
                    break;
                }
            }

            // A current host that is not in the group leaves -1, so the rotation restarts at index
            // 0. With group [a, b, c], current b gives c and current c gives a.
            index++;
            index %= hostList.Count;

            string nextHost = hostList[index];
            int hostIndex = oriUrl.IndexOf(oriHost, StringComparison.OrdinalIgnoreCase);
            urlStr = oriUrl.Substring(0, hostIndex) + nextHost + oriUrl.Substring(hostIndex + oriHost.Length);
        }
        else
        {
            urlStr = oriUrl;
        }

        return urlStr;
    }
}
