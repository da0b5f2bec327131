/*
 * Static game helpers covering several areas: MD5 hashing and DES string encoding, recursive
 * transform and particle tree walks, tolerant float comparison, hex URL encoding, a persisted
 * device id, store opening with host fallback, SharpZipLib zip extraction and creation, and IPv4
 * lookup. Two static fields carry state between calls: UUID caches the device id, and
 * lastMarketReqUrl remembers the market host that last failed while openMarket retries.
 * Configuration values come from the SETTING section of ConfigFileParser.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using LitJson;
using UnityEngine;
using System.Collections.Generic;
using System.Security.Cryptography;
using ICSharpCode.SharpZipLib.Zip;
using Object = UnityEngine.Object;

public class UtilsGame
{
    /// <summary>
    /// Initialization vector shared by EncryptDES and DecryptDES. Both sides must use the same
    /// array.
    /// </summary>
    private static byte[] Keys = {0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00};
    private static readonly string LORRONIA_UUID_KEY = "lorronia_uuid_key";
    /// <summary>
    /// Once this is non-empty, DeviceId skips the PlayerPrefs and device lookups, though the
    /// replacement checks still run.
    /// </summary>
    private static string UUID = string.Empty;
    /// <summary>
    /// DeviceId replaces any id found in this list with the result of getUUID.
    /// </summary>
    private static List<string> blackList = new List<string>
    {
        "96f2cbfab1b962d5721757202247f467",
        "9386d0187d252b97e753cc7f09ad435f",
        "5cb18ab72db2dc5208ee2293251a952a",
        "68428b8a9b0bbd6069b6b78f1c257cff",
        "76154376fdd861aed165cf137a5bd496",
        "84600b593e33be66f7312f0e37ff60a3",
        "6544c69acef62c312d1cdf3804df125d",
        "10a98a93ba3e153b06cadb673b69ebd1"
    };

    /// <summary>
    /// Market server URL whose request failed last. An empty value makes openMarket start from the
    /// configured URL. It is cleared on success and after every host has failed.
    /// </summary>
    private static string lastMarketReqUrl = string.Empty;

    public static string MD5Encrypt(string strText)
    {
        var md5 = System.Security.Cryptography.MD5.Create();
        var result = md5.ComputeHash(Encoding.Default.GetBytes(strText));
        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < result.Length; i++)
        {
            // Each digest byte becomes two lowercase hex digits, giving 32 characters.
            sb.Append(result[i].ToString("x2"));
        }
        return sb.ToString();
    }

    public static string MD5Encrypt16(string ConvertString)
    {
        MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
        // Takes digest bytes 4 to 11. BitConverter writes uppercase pairs joined by dashes, and
        // removing the dashes leaves 16 uppercase hex characters.
        string t2 = BitConverter.ToString(md5.ComputeHash(Encoding.Default.GetBytes(ConvertString)), 4, 8);
        t2 = t2.Replace("-", string.Empty);
        return t2;
    }

    public static string EncryptDES(string encryptString, string encryptKey)
    {
        try
        {
            // Only the first 8 characters of the key are used, as UTF-8 bytes. A shorter key, or
            // one whose UTF-8 bytes are not 8 long, throws and ends in the catch.
            var rgbKey = Encoding.UTF8.GetBytes(encryptKey.Substring(0, 8));
            byte[] rgbIv = Keys;
            byte[] inputByteArray = Encoding.UTF8.GetBytes(encryptString);
            var dCSP = new DESCryptoServiceProvider();
            MemoryStream mStream = new MemoryStream();
            CryptoStream cStream = new CryptoStream(mStream, dCSP.CreateEncryptor(rgbKey, rgbIv), CryptoStreamMode.Write);
            cStream.Write(inputByteArray, 0, inputByteArray.Length);
            cStream.FlushFinalBlock();
            // The DES output is returned as Base64, which is the form DecryptDES expects.
            return Convert.ToBase64String(mStream.ToArray());
        }
        catch
        {
            // On any exception the input is returned unchanged.
            return encryptString;
        }
    }

    public static string DecryptDES(string decryptString, string decryptKey)
    {
        try
        {
            byte[] rgbKey = Encoding.UTF8.GetBytes(decryptKey.Substring(0, 8));
            byte[] rgbIV = Keys;
            // The input must be Base64 produced by EncryptDES with the same first 8 key
            // characters. Otherwise the catch returns the input unchanged.
            byte[] inputByteArray = Convert.FromBase64String(decryptString);
            var dCSP = new DESCryptoServiceProvider();
            MemoryStream mStream = new MemoryStream();
            CryptoStream cStream = new CryptoStream(mStream, dCSP.CreateDecryptor(rgbKey, rgbIV), CryptoStreamMode.Write);
            cStream.Write(inputByteArray, 0, inputByteArray.Length);
            cStream.FlushFinalBlock();
            return Encoding.UTF8.GetString(mStream.ToArray());
        }
        catch
        {
            return decryptString;
        }
    }

    /// <summary>
    /// Returns the existing component of type T or adds one, so repeated calls never stack
    /// duplicates.
    /// </summary>
    public static T addComponent<T>(GameObject gameObject) where T : Component
    {
        var t = gameObject.GetComponent<T>();
        if (t == null)
        {
            t = gameObject.AddComponent<T>();
        }

        return t;
    }

    public static Transform GetChild(Transform transform, string boneName)
    {
        // Searches depth first. Each level first checks its direct children by name, then descends
        // into each child in order. The first match is returned, or null if none is found.
        Transform rt = transform.FindChild(boneName);
        if (rt == null)
        {
            foreach (Transform child in transform)
            {
                rt = GetChild(child, boneName);
                if (rt != null)
                {
                    return rt;
                }
            }
        }
        return rt;
    }

    /// <summary>
    /// Activates the whole subtree, root first. An inactive ancestor above the given transform
    /// still keeps it hidden.
    /// </summary>
    public static void SetActive(Transform transform)
    {
        transform.gameObject.SetActive(true);
        for (int i = 0; i < transform.childCount; i++)
        {
            SetActive(transform.GetChild(i));
        }
    }

    /// <summary>
    /// Changes only the direct children, leaving deeper levels as they are.
    /// </summary>
    public static void SetChildActive(Transform transform, bool active)
    {
        for (int i = 0; i < transform.childCount; i++)
        {
            transform.GetChild(i).gameObject.SetActive(active);
        }
    }

    public static float caclLookAtAngleY(Vector3 curPos, Vector3 lookPos)
    {
        // The result is a yaw in degrees within 0 to 360. If x is positive, it is the angle from
        // +z, between 0 and 180. Otherwise it is the angle from -z plus 180, so (-1,0,0) gives 270
        // and (0,0,-1) gives 180. The y component also widens the angle, because Vector3.Angle
        // measures in 3D.
        var dir = (lookPos - curPos).normalized;
        if(dir.x > 0)
        {
            return Vector3.Angle(dir, Vector3.forward);
        }
        else
        {
            return Vector3.Angle(dir, Vector3.back) + 180.0f;
        }
    }

    public static bool floatZero(float distance)
    {
        // The tolerance of 0.0001 is inclusive at both ends.
        if (distance >= -0.0001f && distance <= 0.0001f)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// First float bigger than the last one.
    /// </summary>
    /// <returns>The bigger.</returns>
    /// <param name="f1">F1.</param>
    /// <param name="f2">F2.</param>
    public static bool floatBigger(float f1, float f2)
    {
        // Requires a margin above 0.001, ten times the floatEqual tolerance. So two values 0.0005
        // apart are neither equal nor bigger.
        return f1 - f2 > 0.001;
    }

    public static bool floatEqual(float f1, float f2)
    {
        return floatZero(f1 - f2);
    }

    public static void SetObjectLayer(int layer, GameObject obj)
    {
        // Unity's bool conversion is false for both null and destroyed objects, which ends the
        // recursion on them.
        if (!obj)
            return;
        obj.layer = layer;

        foreach (Transform child in obj.transform)
            SetObjectLayer(layer, child.gameObject);
    }

    public static string GetOrigionStr(string boneName)
    {
        // Removes every bracketed part. For "a[1]b[2]", the pieces are "a", "1]b" and "2]", which
        // keep "a", "b" and "", giving "ab". Text after a second ']' inside one piece is dropped.
        var strs = boneName.Split('[');
        string str = string.Empty;
        foreach (var s in strs)
        {
            var tmp = s.Split(']');
            if (tmp.Length > 1)
            {
                str += tmp[1];
            }
            else
            {
                str += tmp[0];
            }
        }

        return str;
    }

    public static void bubblesort<T>(List<T> data, Func<T, T, bool> sortfun)
    {
        // Swaps neighbours whenever sortfun(left, right) is true and repeats passes until a pass
        // swaps nothing. For example, (a, b) => a > b sorts ascending. sortfun must return false
        // for equal items, or the passes never stop.
        bool stop = true;
        while (stop)
        {
            stop = false;
            for (int j = 1; j < data.Count; j++)
            {
                if (sortfun(data[j - 1], data[j]))
                {
                    T tmp = data[j];
                    data[j] = data[j - 1];
                    data[j - 1] = tmp;
                    stop = true;
                }
            }
        }
    }

    /// <summary>
    /// 设置粒子缩放
    /// </summary>
    /// <param name="go"></param>
    /// <param name="scale"></param>
    public static void setParticelScale(GameObject go, float scale)
    {
        // GetComponentsInChildren without arguments collects only the active components of go and
        // its children.
        SetParticleScale(scale,
            go.GetComponentsInChildren<ParticleSystem>(),
            go.GetComponentsInChildren<ParticleEmitter>(),
            go.GetComponentsInChildren<ParticleAnimator>(),
            go.GetComponentsInChildren<TrailRenderer>());
    }

    /// <summary>
    /// 根据因子缩放粒子系统参数值
    /// </summary>
    /// <param name="ScaleFactor">因子</param>
    /// <param name="particles">Raw particle systems</param>
    /// <param name="emitters">Legacy emitters</param>
    /// <param name="animators">Legacy animators</param>
    /// <param name="trails">Legacy trails</param>
    public static void SetParticleScale(float ScaleFactor, ParticleSystem[] particles, ParticleEmitter[] emitters, ParticleAnimator[] animators = null, TrailRenderer[] trails = null)
    {
        if (particles != null)
        {
            foreach (var particle in particles)
            {
                // The values are multiplied in place, so scaling by 2 and then by 0.5 restores
                // them. A factor of 0 cannot be undone.
                particle.startSpeed *= ScaleFactor;
                particle.startSize *= ScaleFactor;
                particle.gravityModifier *= ScaleFactor;
            }
        }
        if (emitters != null)
        {
            foreach (var emitter in emitters)
            {
                emitter.minSize *= ScaleFactor;
                emitter.maxSize *= ScaleFactor;
                emitter.worldVelocity *= ScaleFactor;
                emitter.localVelocity *= ScaleFactor;
                emitter.rndVelocity *= ScaleFactor;
                emitter.angularVelocity *= ScaleFactor;
                emitter.rndAngularVelocity *= ScaleFactor;
            }
        }
        if (animators != null)
        {
            foreach (var animator in animators)
            {
                animator.force *= ScaleFactor;
                animator.rndForce *= ScaleFactor;
            }
        }
        if (trails != null)
        {
            foreach (var trail in trails)
            {
                trail.startWidth *= ScaleFactor;
                trail.endWidth *= ScaleFactor;
            }
        }
    }

    /// <summary>
    /// 根据三个空间点确定平面，计算出平面的球心
    /// </summary>
    /// <param name="Point0"></param>
    /// <param name="Point1"></param>
    /// <param name="Point2"></param>
    /// <returns></returns>
    public static Vector3 GetCenter(Vector3 Point0, Vector3 Point1, Vector3 Point2)
    {
        // Solves for the circumcenter of the three points by Cramer's rule. The first two
        // equations, (P1−P0)·X = (|P1|²−|P0|²)/2 and the same for P2, hold points equally far from
        // P0 and P1 or P2. The third, normal·X = normal·P0, keeps X in the triangle's plane.
        // Collinear points make dnm zero.
        float XPoint0 = Point1.x - Point0.x;
        float XPoint1 = Point1.x + Point0.x;
        float YPoint0 = Point1.y - Point0.y;
        float YPoint1 = Point1.y + Point0.y;
        float ZPoint0 = Point1.z - Point0.z;
        float ZPoint1 = Point1.z + Point0.z;
        float XPoint2 = Point2.x - Point0.x;
        float XPoint3 = Point2.x + Point0.x;
        float YPoint2 = Point2.y - Point0.y;
        float YPoint3 = Point2.y + Point0.y;
        float ZPoint2 = Point2.z - Point0.z;
        float ZPoint3 = Point2.z + Point0.z;
        Vector3 LHSPlatform1 = Point1 - Point0;
        Vector3 LHSPlatform2 = Point2 - Point0;
        Vector3 normalVector = Vector3.Cross(LHSPlatform1, LHSPlatform2);

        float PWTemp4 = (XPoint0 * XPoint1 + YPoint0 * YPoint1 + ZPoint0 * ZPoint1) / 2.0f;
        float PWTemp5 = (XPoint2 * XPoint3 + YPoint2 * YPoint3 + ZPoint2 * ZPoint3) / 2.0f;

        float PWTemp6 = normalVector.x * Point0.x + normalVector.y * Point0.y + normalVector.z * Point0.z;
        float dnm = CountDeterminant(XPoint0, YPoint0, ZPoint0, XPoint2, YPoint2, ZPoint2,
       normalVector.x, normalVector.y, normalVector.z);
        float dZ = CountDeterminant(PWTemp4, YPoint0, ZPoint0, PWTemp5, YPoint2, ZPoint2,
            PWTemp6, normalVector.y, normalVector.z);
        float dX = CountDeterminant(XPoint0, PWTemp4, ZPoint0, XPoint2, PWTemp5, ZPoint2,
            normalVector.x, PWTemp6, normalVector.z);
        float dY = CountDeterminant(XPoint0, YPoint0, PWTemp4, XPoint2, YPoint2, PWTemp5,
            normalVector.x, normalVector.y, PWTemp6);
        float kZ = dZ / dnm;
        float kX = dX / dnm;
        float kY = dY / dnm;
        // Despite their names, kZ, kX and kY solve for x, y and z, because dZ, dX and dY replace
        // columns one, two and three. So the vector is (x, y, z).
        return new Vector3(kZ, kX, kY);
    }


    private static float CountDeterminant(float a11, float a12, float a13, float a21, float a22, float a23, float a31,
       float a32, float a33)
    {
        // Sarrus expansion of the determinant whose rows are (a11,a12,a13), (a21,a22,a23) and
        // (a31,a32,a33).
        return a11 * a22 * a33 + a21 * a32 * a13 + a31 * a12 * a23 - a13 * a22 * a31 - a23 * a32 * a11 - a33 * a12 * a21;
    }

    /// <summary>
    /// 将中文转换为字符串并返回  
    /// </summary>
    /// <param name="str">转换得到的字符串</param>
    /// <returns></returns>
    public static string UrlEncode(string str)
    {
        StringBuilder sb = new StringBuilder();
        byte[] byStr = System.Text.Encoding.UTF8.GetBytes(str);
        for (int i = 0; i < byStr.Length; i++)
        {
            sb.Append(@"%" + byStr[i].ToString("x2"));
        }

        return sb.ToString();
    }  

    /// <summary>
    /// Produces the same hex without percent signs, so "a" becomes "61". UrlDecode reverses this
    /// form, not UrlEncode's.
    /// </summary>
    public static string UrlEncode2(string str)
    {
        StringBuilder sb = new StringBuilder();
        byte[] byStr = System.Text.Encoding.UTF8.GetBytes(str);
        for (int i = 0; i < byStr.Length; i++)
        {
            sb.Append(byStr[i].ToString("x2"));
        }

        return sb.ToString();
    }

    /// <summary>
    /// 将转换后的字符串回复为汉字并返回  
    /// </summary>
    /// <param name="str">要回复的字符串</param>
    /// <returns></returns>
    public static string UrlDecode(string str)
    {
        char[] chars = str.ToCharArray();
        byte[] bytes = new Byte[chars.Length / 2];
        int j = 0;
        // Reads two hex digits per byte. An odd trailing character is ignored, and a non-hex pair
        // makes byte.Parse throw.
        for (int i = 0; i < bytes.Length; i++)
        {
            bytes[i] = byte.Parse(chars[j] + "" + chars[j + 1], NumberStyles.HexNumber);
            j += 2;
        }

        str = System.Text.Encoding.UTF8.GetString(bytes);
        return str;
    }

    /// <summary>
    /// Lookup order: the cached value, then the stored PlayerPrefs key, then an MD5 of
    /// SystemInfo.deviceUniqueIdentifier. One particular identifier value is first swapped for
    /// generateDeviceUniqueIdentifier's result. A newly chosen id is written back and saved.
    /// </summary>
    public static string DeviceId()
    {
        bool needsave = false;
        if (string.IsNullOrEmpty(UUID))
        {
            if (PlayerPrefs.HasKey(LORRONIA_UUID_KEY))
            {
                UUID = PlayerPrefs.GetString(LORRONIA_UUID_KEY);
            }
            else
            {
                needsave = true;
                string systemUniqueDeviceId = SystemInfo.deviceUniqueIdentifier;
                if (systemUniqueDeviceId.Equals("cd9e459ea708a948d5c2f5a6ca8838cf"))
                {
                    systemUniqueDeviceId = generateDeviceUniqueIdentifier(true);
                }

                UUID = MD5Encrypt(systemUniqueDeviceId);
            }
        }

        // A listed id is replaced on every call by getUUID's value. That value is empty if the
        // native call fails, and the empty value is saved as well.
        if (blackList.Contains(UUID))
        {
            needsave = true;
            UUID = getUUID();
        }
        else
        {
            string isDebug = ConfigFileParser.Instance.getValue("SETTING", "IS_DEBUG");
            // When IS_DEBUG is "1", every call fetches and saves a fresh id, overriding both the
            // cache and the stored key.
            if (isDebug.Equals("1"))
            {
                needsave = true;
                UUID = getUUID();
            }
        }

        if (needsave)
        {
            PlayerPrefs.SetString(LORRONIA_UUID_KEY, UUID);
            PlayerPrefs.Save();
            needsave = false;
        }
        return UUID;
    }

    /// <summary>
    /// Asks Android's TelephonyManager for getDeviceId. With oldBehavior true, it falls back to
    /// ANDROID_ID only when that call succeeded but returned nothing. With oldBehavior false, it
    /// falls back only when the call threw. If the id is still empty, the first line of the wlan0
    /// address file is used, or a fixed zero string if the file can't be read. The result is always
    /// MD5-hashed.
    /// </summary>
    private static string generateDeviceUniqueIdentifier(bool oldBehavior)
    {
        string deviceId = string.Empty;
        AndroidJavaClass unityPlayerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject activity = unityPlayerClass.GetStatic<AndroidJavaObject>("currentActivity");
        AndroidJavaClass contextClass = new AndroidJavaClass("android.content.Context");
        string telephonyService = contextClass.GetStatic<string>("TELEPHONY_SERVICE");
        AndroidJavaObject telephonyManager = activity.Call<AndroidJavaObject>("getSystemService", new object[] {telephonyService});
        bool getDeviceIdFailed = false;
        try
        {
            deviceId = telephonyManager.Call<string>("getDeviceId", new object[0]);
        }
        catch (Exception)
        {
            getDeviceIdFailed = true;
        }
        if (deviceId == null)
        {
            deviceId = string.Empty;
        }
        if ((getDeviceIdFailed && !oldBehavior) || (!getDeviceIdFailed && deviceId == string.Empty && oldBehavior))
        {
            AndroidJavaClass secureClass = new AndroidJavaClass("android.provider.Settings$Secure");
            string androidIdName = secureClass.GetStatic<string>("ANDROID_ID");
            AndroidJavaObject contentResolver = activity.Call<AndroidJavaObject>("getContentResolver", new object[0]);
            deviceId = secureClass.CallStatic<string>("getString", new object[] {contentResolver, androidIdName});
            if (deviceId == null)
            {
                deviceId = string.Empty;
            }
        }
        if (deviceId == string.Empty)
        {
            string macAddress = "00000000000000000000000000000000";
            try
            {
                StreamReader streamReader = new StreamReader("/sys/class/net/wlan0/address");
                macAddress = streamReader.ReadLine();
                streamReader.Close();
            }
            catch (Exception)
            {
            }
            deviceId = macAddress;
        }
        return MD5Encrypt(deviceId);
    }

    /// <summary>
    /// Hashes the string returned by the activity's native getUUID. Any exception gives an empty
    /// string.
    /// </summary>
    private static string getUUID()
    {
        try
        {
            var uuid = AndroidBridge.activityObj.Call<string>("getUUID", new object[0]);
            return MD5Encrypt(uuid);
        }
        catch (Exception)
        {
        }

        return string.Empty;
    }

    /// <summary>
    /// Tries the native OpenFacebookIntent call with the configured link and id, and opens the link
    /// in the browser if that call throws.
    /// </summary>
    public static void openFacebookFunsUrl()
    {
        var fb_url = ConfigFileParser.Instance.getValue("SETTING", "CONFIG_OF_FACEBOOK_LINK_URL");
        var fb_id = ConfigFileParser.Instance.getValue("SETTING", "CONFIG_OF_FACEBOOK_LINK_ID");
        try
        {
            AndroidBridge.activityObj.Call("OpenFacebookIntent", new object[]
            {
                fb_url, fb_id
            });
        }
        catch (Exception)
        {
            Application.OpenURL(fb_url);
        }
    }

    public static void openMarket()
    {
        string url = ConfigFileParser.Instance.getValue("SETTING", "CONFIG_OF_MARKET_URL");
        openMarket(url);
    }

    /// <summary>
    /// Returns true only when the config value is exactly "1". Missing and empty values count as
    /// false.
    /// </summary>
    public static bool isMycardSupport()
    {
        var isMycard = ConfigFileParser.Instance.getValue("SETTING", "CONFIG_OF_SUPPORT_MYCARD");
        if (string.IsNullOrEmpty(isMycard))
        {
            return false;
        }
        if (isMycard.Equals("1"))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns true only when the config value is exactly "1". Missing and empty values count as
    /// false.
    /// </summary>
    public static bool isBluePaySupport()
    {
        var isBluePay = ConfigFileParser.Instance.getValue("SETTING", "CONFIG_OF_SUPPORT_BLUEPAY");
        if (string.IsNullOrEmpty(isBluePay))
        {
            return false;
        }
        if (isBluePay.Equals("1"))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Asks a market server, appending url as "&amp;url=". The server is the configured URL, or,
    /// after a failure, the next host in its HOST group via fetchUrl. If the configured host has no
    /// HOST group, the first failure falls straight back to openMarketCore. An empty config skips
    /// the server entirely.
    /// </summary>
    public static void openMarket(string url)
    {
        string hostUrl = ConfigFileParser.Instance.getValue("SETTING", "CONFIG_OF_MARKET_URL");
        if (!string.IsNullOrEmpty(lastMarketReqUrl))
        {
            hostUrl = HostUtilInternal.fetchUrl(hostUrl, lastMarketReqUrl);
        }

        if (!string.IsNullOrEmpty(hostUrl))
        {
            WWWLoader.Instance.load(hostUrl + "&url=" + url, delegate (WWW www)
            {
                JsonData data = JsonMapper.ToObject(www.text);
                string typeStr = data["type"].ToString();
                string address = data["url"].ToString();
                int type = Convert.ToInt32(typeStr);
                // A JSON type of 1 sends the returned url to openMarketCore. Any other number
                // opens it directly.
                switch (type)
                {
                    default:  //view
                        Application.OpenURL(address);
                        break;
                    case 1:  //market
                        openMarketCore(address);
                        break;
                }
                // Cleared so that the next openMarket starts again from the configured host.
                lastMarketReqUrl = string.Empty;
            },
            delegate (string error)
            {
                // Each host of the market url's HOST list is asked once; when all have failed,
                // the url is opened as without a market server.
                string firstUrl = ConfigFileParser.Instance.getValue("SETTING", "CONFIG_OF_MARKET_URL");
                if (string.Equals(HostUtilInternal.fetchUrl(firstUrl, hostUrl), firstUrl, StringComparison.OrdinalIgnoreCase))
                {
                    lastMarketReqUrl = string.Empty;
                    openMarketCore(url);
                    return;
                }
                // Stores the failed host so that the recursive call asks fetchUrl for the one
                // after it.
                lastMarketReqUrl = hostUrl;
                openMarket(url);
            },
            10);
        }
        else
        {
            openMarketCore(url);
        }
    }

    /// <summary>
    /// When MyCard or BluePay support is configured, or the channel is anything other than Google
    /// Play, url opens in the browser. On Google Play the native OpenMarket call is tried first,
    /// and the browser is used if it throws.
    /// </summary>
    public static void openMarketCore(string url)
    {
        if (isMycardSupport() == true)
        {
            Application.OpenURL(url);
            return;
        }

        if (isBluePaySupport() == true)
        {
            Application.OpenURL(url);
            return;
        }
        
        if (PlatformManager.Instance.curPlatform.channelType == PlatformChannelType.Android_GooglePlay)
        {
            try
            {
                AndroidBridge.activityObj.Call("OpenMarket", new object[0]);
            }
            catch (Exception)
            {
                Application.OpenURL(url);
            }
        }
        else
        {
            Application.OpenURL(url);
        }
    }

    public static void writeReview()
    {
        var url = ConfigFileParser.Instance.getValue("SETTING", "CONFIG_OF_IOS_REVIEW_URL");
        // An empty config value falls back to the built-in review URL.
        if (string.IsNullOrEmpty(url))
        {
            url = "http://itunes.apple.com/WebObjects/MZStore.woa/wa/viewContentsUserReviews?id=YOUR_APP_ID&pageNumber=0&sortOrdering=2&type=Purple+Software&mt=8";
        }
        Application.OpenURL(url);
    }

    /// <summary>
    /// A missing file only logs an error. Otherwise the opened stream goes to the stream overload.
    /// </summary>
    public static void DecompressToDirectory(string targetPath, string zipFilePath)
    {
        if (File.Exists(zipFilePath))
        {
            var stream = File.OpenRead(zipFilePath);
            DecompressToDirectory(stream, targetPath);
        }
        else
        {
            LoggerHelper.Error("Zip不存在: " + zipFilePath);
        }
    }

    public static string ReplaceFirst(string input, string oldValue, string newValue, int startAt = 0)
    {
        // ReplaceFirst("\\a\\b", "\\", "") gives "a\\b". A missing oldValue returns the input
        // unchanged.
        int start = input.IndexOf(oldValue, startAt);
        if (start < 0)
            return input;
        return input.Substring(0, start) + newValue + input.Substring(start + oldValue.Length);
    }

    public static void DecompressToDirectory(Stream source, string targetPath)
    {
        // For each entry: strip a leading backslash from directory names, then throw IOException
        // if VersionManager.isPathUnderFolder rejects the name. Entries already written stay on
        // disk. Otherwise create the parent folders and copy the data in 2 KB blocks, replacing
        // any existing file.
        targetPath = Path.GetFullPath(targetPath);
        using (var inStream = new ZipInputStream(source))
        {
            ZipEntry item;
            while ((item = inStream.GetNextEntry()) != null)
            {
                string name = item.Name;
                if (item.IsDirectory && item.Name.StartsWith("\\"))
                {
                    name = UtilsGame.ReplaceFirst(item.Name, "\\", string.Empty);
                }
                if (!Version.VersionManager.isPathUnderFolder(targetPath + Path.DirectorySeparatorChar, name))
                {
                    throw new IOException("Zip entry outside the target folder: " + item.Name);
                }
                string path = Path.Combine(targetPath, name);
                string directoryName = Path.GetDirectoryName(path);
                if (!string.IsNullOrEmpty(directoryName) && !Directory.Exists(directoryName))
                {
                    Directory.CreateDirectory(directoryName);
                }
                if (item.IsDirectory)
                {
                    // Directory entries need only their folder, which was created above.
                    continue;
                }
                var cache = new byte[2048];
                using (var file = File.Create(path))
                {
                    int readLength;
                    while ((readLength = inStream.Read(cache, 0, cache.Length)) > 0)
                    {
                        file.Write(cache, 0, readLength);
                    }
                }
            }
        }
    }

    public static void CompressDirectory(string sourcePath, string outputFilePath, int zipLevel = 0)
    {
        // FileMode.Create truncates an existing output file. With the default zipLevel of 0,
        // SharpZipLib stores entries without compression.
        var steam = new FileStream(outputFilePath, FileMode.Create);
        CompressDirectory(steam, sourcePath, zipLevel);
    }

    public static void CompressDirectory(Stream target, string sourcePath, int zipLevel)
    {
        sourcePath = Path.GetFullPath(sourcePath);
        // mark is cut from the front of every listed path, leaving the part below sourcePath with
        // its leading separator.
        int mark = string.IsNullOrEmpty(sourcePath) ? Path.GetPathRoot(sourcePath).Length : sourcePath.Length;
        List<string> list = new List<string>();
        // Directories get a trailing backslash so they are written as entries without data. They
        // are listed before all files.
        list.AddRange(Directory.GetDirectories(sourcePath, "*", SearchOption.AllDirectories).Select(d => d + "\\"));
        list.AddRange(Directory.GetFiles(sourcePath, "*", SearchOption.AllDirectories));
        byte[] data = new byte[4 * 1024 * 1024];
        using (ZipOutputStream outStream = new ZipOutputStream(target))
        {
            outStream.SetLevel(zipLevel);
            foreach (var path in list)
            {
                string filePath = path.Substring(mark);
                // For example, "\\sub\\a.txt" becomes "sub/a.txt". The leading backslash is
                // dropped, and backslashes become the forward slashes zip names use.
                string entryname = filePath.StartsWith("\\") ? UtilsGame.ReplaceFirst(filePath, "\\", string.Empty) : filePath;
                entryname = entryname.Replace("\\", "/");
                outStream.PutNextEntry(new ZipEntry(entryname));
                if (path.EndsWith("\\"))
                {
                    continue;
                }
                using (var f = File.OpenRead(path))
                {
                    int readLength;
                    while ((readLength = f.Read(data, 0, data.Length)) > 0)
                    {
                        outStream.Write(data, 0, readLength);
                    }
                }
            }
            // Finish writes the zip's central directory after the last entry.
            outStream.Finish();
        }
    }

    /// <summary>
    /// Returns the first IPv4 address as text. A lookup with no IPv4 result gives null, and a DNS
    /// exception is logged and also gives null.
    /// </summary>
    public static string GetIPAddressString(string hostName)
    {
        try
        {
            IPAddress[] ipAddresses = Dns.GetHostAddresses(hostName);
            IPAddress ipAddressResult = null;
            foreach (IPAddress ipAddress in ipAddresses)
            {
                if (ipAddress.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                {
                    ipAddressResult = ipAddress;
                    break;
                }
            }

            if (ipAddressResult != null)
            {
                return ipAddressResult.ToString();
            }
            return null;
        }
        catch (Exception e)
        {
            LoggerHelper.Error("dns host:" + hostName + " error:" + e.Message);
            return null;
        }
    }

    /// <summary>
    /// Performs the same lookup without a catch, so DNS exceptions reach the caller. Null means no
    /// IPv4 address was found.
    /// </summary>
    public static IPAddress GetIPAddress(string hostName)
    {
        IPAddress[] ipAddresses = Dns.GetHostAddresses(hostName);
        IPAddress ipAddressResult = null;
        foreach (IPAddress ipAddress in ipAddresses)
        {
            if (ipAddress.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
            {
                ipAddressResult = ipAddress;
                break;
            }
        }

        return ipAddressResult;
    }
}
