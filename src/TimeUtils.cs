/*
 * Static helpers for Unix-epoch seconds, DateTime values, clock strings, engine-clock milliseconds
 * and countdown costs. getLeftTime measures against GetTime's current UTC epoch seconds.
 */
using System;
using UnityEngine;

public class TimeUtils
{
    private static DateTime timeStamp = new DateTime(1970, 1, 1);

    public TimeUtils()
    {
    }

    public static int GetTime()
    {
        // Ticks are 100-nanosecond units, so dividing by 10,000,000 gives whole seconds since the
        // Unix epoch.
        return Convert.ToInt32((DateTime.UtcNow.Ticks - timeStamp.Ticks) / 10000000);
    }

    public static int GetTimeStampMS(bool isreal = true)
    {
        if (isreal)
        {
            // Seconds are multiplied by 1000 and truncated to int. Time.time follows timeScale,
            // while realtimeSinceStartup does not.
            return (int) (Time.realtimeSinceStartup*1000);
        }
        return (int) (Time.time*1000);
    }

    public static string formatTime(string format, int timeStamp)
    {
        DateTime startTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        // Appending seven zeros multiplies the seconds by 10,000,000 to get ticks. For example, 60
        // becomes 600000000 ticks, which is one minute.
        long lTime = long.Parse(timeStamp + "0000000");
        TimeSpan toNow = new TimeSpan(lTime);
        return startTime.Add(toNow).ToString(format).Trim();
    }

    public static DateTime getDateTime(int timeStamp)
    {
        DateTime startTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        long lTime = long.Parse(timeStamp + "0000000");
        TimeSpan toNow = new TimeSpan(lTime);
        DateTime time = startTime.Add(toNow);
        return time;
    }

    public static string formatTime(int timeSec)
    {
        string strTime = "00:00:00";
        // 3725 gives 01:02:05. Hours are not wrapped at 24.
        int hour = timeSec/3600;
        int minute = (timeSec%3600)/60;
        int sec = timeSec%60;
        strTime = string.Format("{0:00}:{1:00}:{2:00}", hour, minute, sec);
        return strTime;
    }

    public static string formatShotTime(int timeSec)
    {
        string strTime = "00:00";
        // 3725 gives 62:05. Minutes are not capped at 59.
        int minute = timeSec / 60;
        int sec = timeSec % 60;
        strTime = string.Format("{0:00}:{1:00}", minute, sec);
        return strTime;
    }

    /// <summary>
    /// Gets the unix time int.
    /// </summary>
    /// <returns>The unix time int.</returns>
    /// <param name="time">.NET中的时间类time.</param>
    public static int getUnixTimeInt(DateTime time)
    {
        int intResult = 0;
        // The epoch is shifted to local time, so a local DateTime yields seconds since the UTC
        // epoch.
        DateTime startTime = TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1)); // 当地时区
        intResult = (int) (time - startTime).TotalSeconds;
        return intResult;
    }

    public static int GetCostByTime(int totalCost, int totalTime, int leftTime)
    {
        // leftTime seconds are rounded up to whole hours and charged as that share of totalTime.
        // With cost 100, totalTime 10 and leftTime 5400, this gives 2 hours and ceil(100 × 0.2) =
        // 20.
        int cost = Mathf.CeilToInt(leftTime/3600f);
        int needCost = Mathf.CeilToInt(totalCost*((float) cost/totalTime));
        return needCost;
    }

    /// <summary>
    /// 每次打开游戏过去的时间和总的倒计时相减，得到实际减到了什么时候。
    /// </summary>
    /// <returns>The left time.</returns>
    /// <param name="lastSynTime">上一次同步倒计时的时间.</param>
    /// <param name="totalLeftTime">当时的全部的剩余时间.</param>
    public static int getLeftTime(int lastSynTime, int totalLeftTime)
    {
        // Synced at 1000 with 300 left, a current time of 1200 gives 100. An expired countdown
        // gives 0.
        return Math.Max(0, lastSynTime + totalLeftTime - GetTime());
    }
}
