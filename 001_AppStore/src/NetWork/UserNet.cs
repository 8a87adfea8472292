using System;
using System.Threading.Tasks;
using AppStore.NetWork.HttpBean;
using AppStore.Utils;

namespace AppStore.NetWork
{
    /// <summary>
    /// Account calls to the store server (paths under NetWorks' app root). Callers are synchronous and
    /// some run on the UI thread, so each request runs on the thread pool and is waited for there.
    /// </summary>
    public static class UserNet
    {
        /// <summary>
        /// Waits for a NetWorks call started on the thread pool: NetWorks awaits without
        /// ConfigureAwait, which would deadlock if it were waited for on the UI thread directly.
        /// </summary>
        internal static T Wait<T>(Func<Task<T>> call)
        {
            return Task.Run(call).GetAwaiter().GetResult();
        }

        private static string Token()
        {
            return UserUtils.UserInfo?.userToken;
        }

        public static UserInfo LoginByPassword(string mobile, string password, bool toast)
        {
            string body = NetWorks.ObjectToJson(new LoginReq { mobile = mobile, password = password });
            return Wait(() => NetWorks.CreateTheNetTask<UserInfo>("user/loginByPassword", body, toast));
        }

        /// <summary>Deletes the signed-in account; codeToken is the SMS code sent to its mobile.</summary>
        public static object Delete(string codeToken)
        {
            string body = NetWorks.ObjectToJson(new CodeReq { token = Token(), code = codeToken });
            return Wait(() => NetWorks.CreateTheNetTask<object>("user/delete", body, true));
        }

        public static LogoutInfo Logout(string mobile)
        {
            string body = NetWorks.ObjectToJson(new LogoutReq { token = Token(), mobile = mobile });
            return Wait(() => NetWorks.CreateTheNetTask<LogoutInfo>("user/logout", body, true));
        }

        public static ConfigPriDetail GetConfigPri()
        {
            string body = NetWorks.GetNormalReqStr(Token(), false);
            return Wait(() => NetWorks.CreateTheNetTask<ConfigPriDetail>("config/privacy", body, false));
        }

        /// <summary>Records the agreed version: kind 1 the privacy policy, 2 the user agreement.</summary>
        public static void AddPriv(string version, int kind)
        {
            string body = NetWorks.ObjectToJson(new PrivReq { token = Token(), version = version, type = kind });
            Wait(() => NetWorks.CreateTheNetTask<object>("config/addPriv", body, false));
        }

        /// <summary>1 when the model is listed, 0 when not, 2 (keep the cached answer) without a reply.</summary>
        public static int CheckDeviceInList(string model)
        {
            string body = NetWorks.ObjectToJson(new DeviceReq { model = model });
            return Wait(() => NetWorks.CreateTheNetTask<int?>("config/device", body, false)) ?? 2;
        }

        public static void SendSms(string mobile, int type)
        {
            string body = NetWorks.ObjectToJson(new SmsReq { mobile = mobile, type = type });
            Wait(() => NetWorks.CreateTheNetTask<object>("user/sendSms", body, true));
        }

        public static UserInfo Register(string mobile, string code, string password)
        {
            string body = NetWorks.ObjectToJson(new RegisterReq { mobile = mobile, code = code, password = password });
            return Wait(() => NetWorks.CreateTheNetTask<UserInfo>("user/register", body, true));
        }

        public static object ForgetPwd(string mobile, string code, string password)
        {
            string body = NetWorks.ObjectToJson(new RegisterReq { mobile = mobile, code = code, password = password });
            return Wait(() => NetWorks.CreateTheNetTask<object>("user/forgetPwd", body, true));
        }

        public static UserInfo UpdateInfo(string headImg, string nickName)
        {
            string body = NetWorks.ObjectToJson(new InfoReq { token = Token(), headImg = headImg, nickName = nickName });
            return Wait(() => NetWorks.CreateTheNetTask<UserInfo>("user/updateInfo", body, true));
        }

        public static ConfigMumu GetConfigMumu()
        {
            string body = NetWorks.GetNormalReqStr(Token(), false);
            return Wait(() => NetWorks.CreateTheNetTask<ConfigMumu>("config/mumu", body, false));
        }
    }

    public class LoginReq
    {
        public string mobile;
        public string password;
    }

    public class RegisterReq
    {
        public string mobile;
        public string code;
        public string password;
    }

    public class SmsReq
    {
        public string mobile;
        public int type;
    }

    public class CodeReq
    {
        public string token;
        public string code;
    }

    public class LogoutReq
    {
        public string token;
        public string mobile;
    }

    public class InfoReq
    {
        public string token;
        public string headImg;
        public string nickName;
    }

    public class PrivReq
    {
        public string token;
        public string version;
        public int type;
    }

    public class DeviceReq
    {
        public string model;
    }
}
