/*
 * Serializable record naming an invite's sender and receiver.
 */
using System;

namespace aldetor
{
    [Serializable]
    public class InviteData
    {
        public string sender;
        public string receiver;
    }
}
