using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Loads urls through WWW and polls them each frame: onFinish with the loaded WWW, onError on an
/// error or when the timeout passes. A finished WWW stays under its url until disposed; a newer load
/// of the url, started from the finished one's callback, is left running by that callback's dispose.
/// </summary>
public class WWWLoader : MonoBehaviour
{
    public static WWWLoader Instance;

    private class LoadItem
    {
        public WWW www;
        public Action<WWW> onFinish;
        public Action<string> onError;
        public float timeout;
        public float startTime;
        public bool finished;
    }

    private Dictionary<string, LoadItem> m_items = new Dictionary<string, LoadItem>();

    private void Awake()
    {
        Instance = this;
    }

    public void load(string url, Action<WWW> onFinish, Action<string> onError, float timeout)
    {
        release(url, true);
        LoadItem item = new LoadItem();
        item.www = new WWW(url);
        item.onFinish = onFinish;
        item.onError = onError;
        item.timeout = timeout;
        item.startTime = Time.realtimeSinceStartup;
        m_items[url] = item;
    }

    public WWW getWWW(string url)
    {
        LoadItem item;
        if (m_items.TryGetValue(url, out item))
        {
            return item.www;
        }
        return null;
    }

    public void dispose(string url)
    {
        dispose(url, true);
    }

    /// <summary>
    /// Forgets the url's finished WWW; disposeWWW also releases the WWW itself.
    /// </summary>
    public void dispose(string url, bool disposeWWW)
    {
        LoadItem item;
        if (m_items.TryGetValue(url, out item) && item.finished)
        {
            release(url, disposeWWW);
        }
    }

    private void release(string url, bool disposeWWW)
    {
        LoadItem item;
        if (m_items.TryGetValue(url, out item))
        {
            m_items.Remove(url);
            item.finished = true;
            if (disposeWWW)
            {
                item.www.Dispose();
            }
        }
    }

    private void Update()
    {
        foreach (KeyValuePair<string, LoadItem> pair in new List<KeyValuePair<string, LoadItem>>(m_items))
        {
            LoadItem item = pair.Value;
            if (item.finished)
            {
                continue;
            }
            string error = null;
            if (!string.IsNullOrEmpty(item.www.error))
            {
                error = item.www.error;
            }
            else if (item.www.isDone)
            {
                item.finished = true;
                if (item.onFinish != null)
                {
                    item.onFinish(item.www);
                }
                continue;
            }
            else if (Time.realtimeSinceStartup - item.startTime > item.timeout)
            {
                error = "timeout";
            }
            if (error != null)
            {
                release(pair.Key, true);
                if (item.onError != null)
                {
                    item.onError(error);
                }
            }
        }
    }
}
