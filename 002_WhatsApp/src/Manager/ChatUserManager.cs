/*
 * Caches chat-id-to-name pairs in one shared instance. Callers fill it through AddUser, or GetUser
 * resolves ids that match the address pattern through Util.SendId2Name and stores the result, so
 * later lookups of that id come from the dictionary.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using WhatsApp.Helper;

namespace WhatsApp.Manager
{
    /// <summary>
    /// This class is used to store and get id->username map
    /// </summary>
    public class ChatUserManager
    {
        private ChatUserManager()
        {
        }

        /// <summary>
        /// Inserts or overwrites, so a second call with the same key replaces the earlier name.
        /// </summary>
        public void AddUser(string key, string value)
        {
            if (!userDic.ContainsKey(key))
            {
                userDic.Add(key, value);
            }
            else
            {
                userDic[key] = value;
            }
        }

        public string GetUser(string key)
        {
            try
            {
                if (!String.IsNullOrEmpty(key) )
                {
                    // Cached names come first, including ones set by AddUser, so an id already
                    // stored is not resolved again.
                    if (this.userDic.ContainsKey(key))
                    {
                        return this.userDic[key];
                    }
                    else if (Regex.IsMatch(key, idRegular))
                    {
                        // IsMatch is unanchored, so the pattern only has to appear somewhere
                        // inside the key; keys that don't match fall through and are returned
                        // unchanged.
                        string user = Util.SendId2Name(key);
                        userDic.Add(key, user);
                        return user;
                    }
                }
                return key;
            }
            catch (Exception e)
            {
                LogHelper.WriteLog("GetUser", "Get user failed.", e);
                // Null here tells the caller the lookup threw, unlike the unchanged key returned
                // for empty or unmatched input.
                return null;
            }
        }


        #region private property / member

        string idRegular = @"[\w!#$%&'*+/=?^_`{|}~-]+(?:\.[\w!#$%&'*+/=?^_`{|}~-]+)*@s.whatsapp.net";
        private Dictionary<string, string> userDic = new Dictionary<string, string>();
        #endregion

        #region Singleton

        private static readonly object _lock = new object();  //lock

        private static ChatUserManager _instance = null;

        public static ChatUserManager GetInstance()
        {
            // lock cause low efficiency, just like singleton version 2
            // so we'll check more than once
            if (_instance == null)
            {
                lock (_lock)
                {
                    if (_instance == null)
                    {
                        _instance = new ChatUserManager();
                    }
                }
            }

            return _instance;
        }

        #endregion
    }
}
