// Stand-in for the game's backend: the registered players and their sessions, in memory while the server runs (a
// restart forgets them; the game then cannot log in with its stored credentials).
using System;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace Server
{
    public class Accounts
    {
        private Dictionary<string, Account> byId = new Dictionary<string, Account>();
        private Dictionary<string, Account> bySession = new Dictionary<string, Account>();

        public IEnumerable<Account> All
        {
            get { return byId.Values; }
        }

        /// <summary>
        /// A new player with a random 24-hex-digit id (the game takes its last eight characters as the handle) and a
        /// random password.
        /// </summary>
        public Account Register()
        {
            Account account = new Account();
            do
            {
                account.UserId = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(12));
            } while (byId.ContainsKey(account.UserId));
            account.Password = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(16));
            byId.Add(account.UserId, account);
            return account;
        }

        /// <summary>
        /// A new session id for the right password; null for an unknown user or a wrong password. Earlier sessions of
        /// the player stay valid.
        /// </summary>
        public string Login(string _userId, string _password)
        {
            Account account = ById(_userId);
            if (account == null || account.Password != _password)
            {
                return null;
            }
            string sessionId = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(16));
            bySession.Add(sessionId, account);
            account.LastLogin = Json.UnixNow();
            return sessionId;
        }

        public Account ById(string _userId)
        {
            Account account;
            if (_userId != null && byId.TryGetValue(_userId, out account))
            {
                return account;
            }
            return null;
        }

        public Account BySession(string _sessionId)
        {
            Account account;
            if (_sessionId != null && bySession.TryGetValue(_sessionId, out account))
            {
                return account;
            }
            return null;
        }

        public Account ByHandle(string _handle)
        {
            foreach (Account account in byId.Values)
            {
                if (account.Handle == _handle)
                {
                    return account;
                }
            }
            return null;
        }
    }
}
