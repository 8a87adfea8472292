using System;
using AppStore.NetWork.HttpBean;
using AppStore.Utils;

namespace AppStore.NetWork
{
    /// <summary>
    /// Account calls to the store server. Placeholder: the calls land with issue #6.
    /// </summary>
    public static class UserNet
    {
        public static UserInfo LoginByPassword(string mobile, string password, bool toast)
        {
            throw new NotImplementedException("UserNet.LoginByPassword: issue #6");
        }

        public static object Delete(string codeToken)
        {
            throw new NotImplementedException("UserNet.Delete: issue #6");
        }

        public static LogoutInfo Logout(string mobile)
        {
            throw new NotImplementedException("UserNet.Logout: issue #6");
        }

        public static ConfigPriDetail GetConfigPri()
        {
            throw new NotImplementedException("UserNet.GetConfigPri: issue #6");
        }

        public static void AddPriv(string version, int kind)
        {
            throw new NotImplementedException("UserNet.AddPriv: issue #6");
        }

        public static int CheckDeviceInList(string model)
        {
            throw new NotImplementedException("UserNet.CheckDeviceInList: issue #6");
        }

        public static void SendSms(string mobile, int type)
        {
            throw new NotImplementedException("UserNet.SendSms: issue #6");
        }

        public static UserInfo Register(string mobile, string code, string password)
        {
            throw new NotImplementedException("UserNet.Register: issue #6");
        }

        public static object ForgetPwd(string mobile, string code, string password)
        {
            throw new NotImplementedException("UserNet.ForgetPwd: issue #6");
        }

        public static UserInfo UpdateInfo(string headImg, string nickName)
        {
            throw new NotImplementedException("UserNet.UpdateInfo: issue #6");
        }

        public static ConfigMumu GetConfigMumu()
        {
            throw new NotImplementedException("UserNet.GetConfigMumu: issue #6");
        }
    }
}
