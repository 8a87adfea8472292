/*
 * Keeps the logged-in user and the saved logins in static fields, and persists the logins to
 * application settings as AES-encrypted JSON. LoginBySave loads the saved set at startup; when the
 * current entry has LoginSet 2, it logs in again with the stored mobile and password.
 * SaveLogginInfoByCache and DeleteLogin keep the list and current entry up to date and write it
 * back. DeleteUser removes the account on the server first, and only then clears the local user
 * and its saved login.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using AppStore.Utils;
using MediaType = System.Net.Http.Headers.MediaTypeHeaderValue;
using HttpClient = System.Net.Http.HttpClient;
using AppStore.NetWork;
using System.Windows.Forms;

namespace AppStore.Utils
{
    internal class UserUtils
    {

        /// <summary>
        /// Null means no user. NetWorks reads userToken from here when building request headers.
        /// </summary>
        public static UserInfo UserInfo;
        /// <summary>
        /// May be null until LoginBySave or SaveLogginInfoByCache loads it.
        /// </summary>
        public static LogginInfoSet LogginInfoSet;

        public static UserInfo LoginBySave()
        {

            LogginInfoSet = GetLogginInfoFromCache();

            if (LogginInfoSet == null)
            {
                UserInfo = null;
                // Nothing cached or readable, so start with an empty list that later saves and
                // deletes can work on.
                LogginInfoSet = new LogginInfoSet { list = new List<LogginInfo>() };
            }
            else if (LogginInfoSet.info != null)
            {
                // Only LoginSet 2 triggers a server login; any other value leaves UserInfo as it
                // was.
                switch (LogginInfoSet.info.LoginSet)
                {
                    case 2:
                        UserInfo = GetUserInfoFromServer(LogginInfoSet.info, false);
                        break;
                }
            }
            else
            {
                UserInfo = null;
            }

            return UserInfo;

        }

        private static UserInfo GetUserInfoFromServer(LogginInfo info, bool toast)
        {
            // Whatever LoginByPassword returns replaces UserInfo, including a null result.
            UserInfo = UserNet.LoginByPassword(info.mobile, info.password,toast);

            return UserInfo;
        }

        public static LogginInfoSet GetLogginInfoSet()
        {
            return LogginInfoSet;
        }

        private static LogginInfoSet GetLogginInfoFromCache()
        {
            var bCrypt = Properties.Settings.Default.LogginInfo;
            // Tries the encrypted form first and falls back to plain JSON only if decryption
            // throws. A JSON parse failure returns null from JsonToObject rather than throwing, so
            // it never reaches the fallback.
            try
            {
                return (LogginInfoSet)NetWorks.JsonToObject(Strings.AESDecryptedString(bCrypt),new LogginInfoSet());
            }
            catch
            {
                try
                {
                    return (LogginInfoSet)NetWorks.JsonToObject(bCrypt, new LogginInfoSet());
                }
                catch
                {
                    
                }
            }
            
            return null;
        }

        public static void SaveLogginInfoSet()
        {
            // Writes the whole set, list and current entry, over the previous setting.
            var bjson = NetWorks.ObjectToJson(LogginInfoSet);
            var bCrypt = Strings.AESEncryptedString(bjson);
            
            Properties.Settings.Default.LogginInfo = bCrypt;
            Properties.Settings.Default.Save();
        }
        
        public static void SaveLogginInfoByCache(LogginInfo info)
        {
            try
            {
                if (LogginInfoSet == null)
                {
                    LogginInfoSet = GetLogginInfoFromCache();
                }
                if (LogginInfoSet == null)
                {
                    LogginInfoSet = new LogginInfoSet { list = new List<LogginInfo>() };
                }

                // Rebuilds the list without any entry for the same mobile and appends the new one,
                // so each mobile appears once and the latest login ends up last. Example: with [A,
                // B], saving a new B' gives [A, B'] and info becomes B'.
                List<LogginInfo> infos = new List<LogginInfo>();
                foreach (var i in LogginInfoSet.list)
                {
                    if (i.mobile != info.mobile)
                    {
                        infos.Add(i);
                    }
                }
                
                infos.Add(info);
            
                LogginInfoSet.list = infos;
                LogginInfoSet.info = info;
            
                SaveLogginInfoSet();
            }
            catch (Exception e)
            {
                
            }
            
        }

        /// <summary>
        /// Stored as plain JSON, unlike the encrypted login set.
        /// </summary>
        private static void SaveUserInfo()
        {
            var bJson = NetWorks.ObjectToJson(UserInfo);
            
            Properties.Settings.Default.UserInfo = bJson;
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Removes the first entry for mobile, clears the current entry and saves. Returning right
        /// after Remove stops the foreach before it continues over the changed list. LogginInfoSet
        /// must be non-null; if nothing matches, nothing is saved.
        /// </summary>
        public static void DeleteLogin(string mobile)
        {
            foreach (var i in LogginInfoSet.list)
            {
                if (i.mobile.Equals(mobile))
                {
                    LogginInfoSet.info = null;
                    LogginInfoSet.list.Remove(i);
                    SaveLogginInfoSet();
                    return;
                }
            }
        }

        public static bool DeleteUser(string mobile, string codeToken)
        {
            // Local state is cleared only when the server call returns non-null; otherwise the
            // user and saved login stay as they are.
            if (UserNet.Delete(codeToken) != null)
            {
                UserInfo = null;
                DeleteLogin(mobile);

                return true;
            }
            return false;
        }
    }
    
    /// <summary>
    /// One saved login, including the LoginSet mode that LoginBySave checks.
    /// </summary>
    [DataContract]
    public class LogginInfo
    {
        [DataMember(Name = "mobile")]
        public string mobile;
        [DataMember(Name = "password")]
        public string password;
        [DataMember(Name = "LoginSet")]
        public int LoginSet;
    }

    /// <summary>
    /// list holds every saved login; info is the entry used for automatic login at startup.
    /// </summary>
    [DataContract]
    public class LogginInfoSet
    {
        [DataMember(Name = "list")]
        public List<LogginInfo> list;
        [DataMember(Name = "info")]
        public LogginInfo info;
    }

    /// <summary>
    /// User profile as read from the server; userToken is copied into the h-info header.
    /// </summary>
    [DataContract]
    public class UserInfo
    {
        [DataMember(Name = "birthday")]
        public string birthday;
        
        [DataMember(Name = "headImg")]
        public string headImg;
        
        [DataMember(Name = "idCard")]
        public string idCard;
        
        [DataMember(Name = "isVerified")]
        public bool isVerified;
        
        [DataMember(Name = "mobile")]
        public string mobile;
        
        [DataMember(Name = "nickName")]
        public string nickName;
        
        [DataMember(Name = "realName")]
        public string realName;
        
        [DataMember(Name = "sex")]
        public int sex;
        
        [DataMember(Name = "userId")]
        public int userId;
        
        [DataMember(Name = "userToken")]
        public string userToken;
    }

}
