/*
 * Carries the app's HTTP traffic: each request posts a JSON body to the app service prefix through
 * one shared HttpClient, with signed headers built from device and user info. GetDataFrom and
 * GetDataArrFrom do the POST and deserialize into MessageRes or MessageArrrRes, turning exceptions
 * or unreadable replies into a code -100 result. CreateTheNetTask and CreateTheNetArrTask sit on
 * top of them: they open the time-error window for -201, optionally toast msg for other nonzero
 * codes, and hand back only the data payload. JsonToObject, ObjectToJson and MD5 are the shared
 * serialization and signing helpers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Management;
using System.Net;
using System.Net.Http;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using AppStore.WinPage;

namespace AppStore.Utils;

internal class NetWorks
{
    /// <summary>
    /// Picks the real or dev base URL and map URL during type initialization, so the choice is
    /// fixed for the process lifetime.
    /// </summary>
    public static readonly bool IS_REAL = true;

    /// <summary>
    /// One client is shared by every request; its timeout can only be changed before the first
    /// request is sent.
    /// </summary>
    private static readonly HttpClient HttpClientWork = new HttpClient();

    public static readonly string BaseUrl = IS_REAL ? PubDef.BaseRealUrl : PubDef.BaseDevUrl;

    /// <summary>
    /// Every relative url passed to GetDataFrom and GetDataArrFrom is appended to this prefix.
    /// </summary>
    private static readonly string BaseAppUrl = BaseUrl + "/as-service/as1.0/app/";

    public static readonly string BookUrl = "https://www.vendor.example/Terms_of_Use_Notice_Privacy_Policy/OthersForum_Site/";

    public static string PriUrl = PubDef.BaseRealUrl + "/as/web/h5/" + PubDef.PriPath;

    public static string DelUrl = PubDef.BaseRealUrl + "/as/web/h5/" + PubDef.DelPath;

    public static string AiPriUrl = PubDef.BaseRealUrl + "/as/web/h5/" + PubDef.AiPriPath;

    public static string AiBookUrl = PubDef.BaseRealUrl + "/as/web/h5/" + PubDef.AiBookPath;

    public static string FaqUrl = PubDef.BaseRealUrl + "/as/web/h5/" + PubDef.FaqPath;

    public static string ConUrl = PubDef.BaseRealUrl + "/as/web/h5/" + PubDef.ConPath;

    public static readonly string BookDorsalinUrl = "https://portal.vendor.example/dorsalin/web/info/userTcp.html";

    public static readonly string PriDorsalinUrl = "https://portal.vendor.example/dorsalin/web/info/privacy.html";

    public static readonly string BookBriveriaUrl = "https://www.vendor.example/store/agreement?type=1";

    public static readonly string PriBriveriaUrl = "https://www.vendor.example/store/agreement?type=2";

    public static readonly string StoreBaseUrl = "/as-service/as1.0/third/pub/briveriaStore/index?";

    /// <summary>
    /// Built during type initialization from BaseUrl, so it follows IS_REAL.
    /// </summary>
    public static readonly string StoreUrl = BaseUrl + StoreBaseUrl + "sid=" + PubDef.THESET;

    public static readonly string AppDownUrl = "https://portal.vendor.example/dorsalin/web/pc/dist/index.html#/";

    public static readonly string AUserPriUrl = PubDef.BaseRealUrl + "/as/web/h5/asusup.html";

    public static readonly string RealMapUrl = "https://files.partner.example/as/file/appMapping/";

    public static readonly string DevMapUrl = "https://files.partner.example/as/file/appMapping/";

    public static readonly string MapUrl = (IS_REAL ? RealMapUrl : DevMapUrl);

    /// <summary>
    /// Cache for GetNormalReqStr; null until the first call.
    /// </summary>
    public static string NormalReqStr;

    public static void InintSet()
    {
        try
        {
            // A ten-second timeout for every request. HttpClient throws if this is set after a
            // request has started, and the catch then leaves the default timeout in place.
            HttpClientWork.Timeout = new TimeSpan(0, 0, 10);
        }
        catch
        {
        }
    }

    /// <summary>
    /// Returns only the list payload. Code -201 opens the time-error window and still returns data.
    /// Any other nonzero code, including the -100 fallback, toasts msg when toast is set and
    /// returns null.
    /// </summary>
    public static async Task<List<T>> CreateTheNetArrTask<T>(string url, string paramss, bool toast)
    {
        MessageArrrRes<T> dataMsg = await GetDataArrFrom<T>(url, paramss);
        if (dataMsg.code == -201)
        {
            MessageUtils.ShowErrTimeWindow();
        }
        else if (dataMsg.code != 0)
        {
            if (toast)
            {
                MessageUtils.ShowToast(dataMsg.msg);
            }
            return null;
        }
        return dataMsg.data;
    }

    /// <summary>
    /// With getOnly true, a cached string is reused and Token is ignored; with false, the cache is
    /// rebuilt from Token. Example: a first call with token "a" caches the JSON of a NormalReq
    /// holding "a", and later getOnly calls with token "b" still return that same string.
    /// </summary>
    public static string GetNormalReqStr(string Token, bool getOnly)
    {
        if (NormalReqStr != null && getOnly)
        {
            return NormalReqStr;
        }
        NormalReq normalReq = new NormalReq
        {
            token = Token
        };
        NormalReqStr = ObjectToJson(normalReq);
        return NormalReqStr;
    }

    /// <summary>
    /// A null reply gives default(T). Code -201 opens the time-error window but still returns data.
    /// Code -2 and any other nonzero code toast msg when toast is set and give default(T).
    /// </summary>
    public static async Task<T> CreateTheNetTask<T>(string url, string paramss, bool toast)
    {
        MessageRes<T> dataMsg = await GetDataFrom<T>(url, paramss);
        if (dataMsg == null)
        {
            return default(T);
        }
        if (dataMsg.code == -201)
        {
            MessageUtils.ShowErrTimeWindow();
        }
        else if (dataMsg.code == -2)
        {
            if (toast)
            {
                MessageUtils.ShowToast(dataMsg.msg);
            }
            return default(T);
        }
        else if (dataMsg.code != 0)
        {
            if (toast)
            {
                MessageUtils.ShowToast(dataMsg.msg);
            }
            return default(T);
        }
        return dataMsg.data;
    }

    public static async Task<MessageRes<T>> GetDataFrom<T>(string url, string paramss)
    {
        MessageRes<T> dataMsg = null;
        try
        {
            StringContent formContent = new StringContent(paramss);
            // Headers are attached to the content itself, so the signature and time belong to this
            // single request.
            SetTheHeader(formContent, null);
            HttpResponseMessage response = await HttpClientWork.PostAsync(BaseAppUrl + url, formContent);
            string jsonString = (await response.Content.ReadAsStringAsync()).ToString();
            dataMsg = (MessageRes<T>)JsonToObject(jsonString, new MessageRes<T>());
        }
        catch (Exception ex)
        {
            Files.Log("网络请求数据异常=====>" + ex.Message);
        }
        // A network exception or an unreadable body leaves dataMsg null. For every url except the
        // sts/appDownload endpoint, this becomes a code -100 result.
        if (dataMsg == null && !url.Contains("sts/appDownload"))
        {
            dataMsg = new MessageRes<T>
            {
                code = -100,
                msg = "网络或服务器异常"
            };
        }
        else if (dataMsg == null || (dataMsg.code == 0 && dataMsg.data == null))
        {
            // For sts/appDownload with no reply, or any code-0 reply with null data, a stock
            // success with data "ok" is substituted. When T cannot be read from the string "ok",
            // JsonToObject returns null here, which CreateTheNetTask turns into default(T).
            dataMsg = (MessageRes<T>)JsonToObject("{\"code\":0,\"data\":\"ok\"}", new MessageRes<T>());
        }
        return dataMsg;
    }

    /// <summary>
    /// Serializes the identity sent as h-info: the settings Device value, the BIOS model and a
    /// fixed ct of 9, with sid and cf chosen by PubDef.ARM. Example: on ARM, sid is PubDef.THESET +
    /// 3 and cf is 2; otherwise sid is THESET and cf is 1. tk is filled only when a user is logged
    /// in.
    /// </summary>
    public static string GetTheInfoStr()
    {
        NetInfo netInfo = new NetInfo
        {
            cdd = SettingUtils.TheSettings.Device,
            ct = 9,
            md = Bios.Model
        };
        if (PubDef.ARM)
        {
            netInfo.sid = PubDef.THESET + 3;
            netInfo.cf = 2;
        }
        else
        {
            netInfo.cf = 1;
            netInfo.sid = PubDef.THESET;
        }
        UserInfo userInfo = UserUtils.UserInfo;
        if (userInfo != null)
        {
            netInfo.tk = userInfo.userToken;
        }
        return ObjectToJson(netInfo);
    }

    /// <summary>
    /// Computes the same signature as SetTheHeader but returns the four values as one JSON object
    /// instead of attaching them to a request.
    /// </summary>
    public static string GetTheHeader()
    {
        // Milliseconds since the Unix epoch in UTC: ticks are 100 ns, so dividing the tick
        // difference by 10,000 gives ms. Example: 1,000,000 ticks after the epoch gives "100".
        string time = ((DateTime.UtcNow.Ticks - new DateTime(1970, 1, 1, 0, 0, 0, 0).Ticks) / 10000).ToString();
        string secret = "YOUR_APP_SECRET";
        string info = GetTheInfoStr();
        string accessId = "YOUR_ACCESS_ID";
        // The signed string is the secret, then each header name followed by its value in the
        // order access id, time, info, then the secret again; any change in order or separators
        // changes h-sign.
        string str = secret + "h-access-id" + accessId + "h-time" + time + "h-info" + info + secret;
        return ObjectToJson(new HeaderData
        {
            infoStr = info,
            idStr = accessId,
            timeStr = time,
            sigStr = MD5(str)
        });
    }

    /// <summary>
    /// Either argument may be null and is then skipped. Time and signature are recomputed on each
    /// call, so every request carries a fresh timestamp.
    /// </summary>
    public static void SetTheHeader(StringContent formContent, WebClient client)
    {
        string time = ((DateTime.UtcNow.Ticks - new DateTime(1970, 1, 1, 0, 0, 0, 0).Ticks) / 10000).ToString();
        string secret = "YOUR_APP_SECRET";
        string info = GetTheInfoStr();
        string accessId = "YOUR_ACCESS_ID";
        string str = secret + "h-access-id" + accessId + "h-time" + time + "h-info" + info + secret;
        if (formContent != null)
        {
            formContent.Headers.Add("h-info", info);
            formContent.Headers.Add("h-access-id", accessId);
            formContent.Headers.Add("h-time", time);
            formContent.Headers.Add("h-sign", MD5(str));
            // The StringContent constructor sets a text/plain content type, so only its media type
            // is switched to JSON.
            formContent.Headers.ContentType.MediaType = "application/json";
        }
        if (client != null)
        {
            client.Headers.Add("h-info", info);
            client.Headers.Add("h-access-id", accessId);
            client.Headers.Add("h-time", time);
            client.Headers.Add("h-sign", MD5(str));
        }
    }

    /// <summary>
    /// Headers are built before the try here, so an exception from GetTheInfoStr reaches the caller
    /// instead of becoming -100. A null or unreadable reply always becomes -100, with no
    /// appDownload special case.
    /// </summary>
    public static async Task<MessageArrrRes<T>> GetDataArrFrom<T>(string url, string paramss)
    {
        StringContent formContent = new StringContent(paramss);
        SetTheHeader(formContent, null);
        MessageArrrRes<T> dataMsg = null;
        try
        {
            HttpResponseMessage response = await HttpClientWork.PostAsync(BaseAppUrl + url, formContent);
            string jsonString = (await response.Content.ReadAsStringAsync()).ToString();
            dataMsg = (MessageArrrRes<T>)JsonToObject(jsonString, new MessageArrrRes<T>());
        }
        catch (Exception ex)
        {
            Files.Log("网络请求数据异常=====>" + ex.Message);
        }
        if (dataMsg == null)
        {
            dataMsg = new MessageArrrRes<T>
            {
                code = -100,
                msg = "网络或服务器异常"
            };
        }
        return dataMsg;
    }

    /// <summary>
    /// obj only supplies the runtime type to read. Any parse failure returns null instead of
    /// throwing, so callers must check the cast result for null.
    /// </summary>
    public static object JsonToObject(string jsonString, object obj)
    {
        try
        {
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(obj.GetType());
            MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(jsonString));
            return serializer.ReadObject(ms);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// obj must not be null, since its runtime type picks the serializer; the written bytes are
    /// decoded as UTF-8.
    /// </summary>
    public static string ObjectToJson(object obj)
    {
        DataContractJsonSerializer serializer = new DataContractJsonSerializer(obj.GetType());
        MemoryStream stream1 = new MemoryStream();
        serializer.WriteObject(stream1, obj);
        byte[] dataBytes = new byte[stream1.Length];
        // WriteObject leaves the position at the end, so the stream is rewound before reading it
        // back.
        stream1.Position = 0L;
        stream1.Read(dataBytes, 0, (int)stream1.Length);
        return Encoding.UTF8.GetString(dataBytes);
    }

    /// <summary>
    /// Lowercase hex MD5 of the string encoded with Encoding.Default, so the bytes hashed for
    /// non-ASCII characters depend on that encoding.
    /// </summary>
    public static string MD5(string str)
    {
        try
        {
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            byte[] bytes = Encoding.Default.GetBytes(str);
            byte[] hashBytes = md5.ComputeHash(bytes);
            md5.Clear();
            string strb = "";
            for (int i = 0; i < hashBytes.Length; i++)
            {
                // ToString("X") drops the leading zero, which PadLeft restores. Example: byte 10
                // gives "A", padded to "0A", lowercased at the end to "0a".
                strb += hashBytes[i].ToString("X").PadLeft(2, '0');
            }
            return strb.ToLower();
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
            // On failure an empty signature is returned, never the unhashed input.
            return "";
        }
    }
}
/// <summary>
/// Single-object reply envelope; the callers above treat code 0 as success and show msg otherwise.
/// </summary>
[DataContract]
public class MessageRes<T>
{
    [DataMember(Name = "code")]
    public int code;

    [DataMember(Name = "data")]
    public T data;

    [DataMember(Name = "msg")]
    public string msg;
}
/// <summary>
/// The same envelope with a list payload, read by GetDataArrFrom.
/// </summary>
[DataContract]
public class MessageArrrRes<T>
{
    [DataMember(Name = "code")]
    public int code;

    [DataMember(Name = "data")]
    public List<T> data;

    [DataMember(Name = "msg")]
    public string msg;
}
public class NormalReq
{
    public string token;
}
public class HeaderData
{
    [DataMember(Name = "infoStr")]
    public string infoStr;

    [DataMember(Name = "idStr")]
    public string idStr;

    [DataMember(Name = "timeStr")]
    public string timeStr;

    [DataMember(Name = "sigStr")]
    public string sigStr;
}
/// <summary>
/// Device and user identity, serialized into both the h-info header and the signed string.
/// </summary>
[DataContract]
public class NetInfo
{
    [DataMember(Name = "cdd")]
    public string cdd;

    [DataMember(Name = "sid")]
    public int sid;

    [DataMember(Name = "ct")]
    public int ct;

    [DataMember(Name = "md")]
    public string md;

    [DataMember(Name = "tk")]
    public string tk;

    [DataMember(Name = "cf")]
    public int cf;
}
