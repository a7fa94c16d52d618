/*
 * Builds signed, URL-encoded request bodies and checks the HTTP status of responses. GetSignedBody
 * adds a server-time timestamp to the fields, sorts them, and appends an HMAC-SHA256 signature as
 * the auth field. CheckStatusCode reads the STATUS response header.
 */
using UnityEngine;
using System.Security.Cryptography;
using System.Text;
using System;
using System.Collections.Generic;
using aldetor.brabemex;

namespace aldetor.admintool
{
    public class AdminHelper
    {
        public AdminHelper ()
        {
        }

        public static byte[] GetSignedBody(string _apiKey, Dictionary<string, string> _body)
        {
            var today = BrabeMexService.Instance.GetServerTime().ToUniversalTime();
            // Whole seconds since the Unix epoch, taken from server time rather than the device
            // clock.
            var unixTimestamp = (int)(today.Subtract(new System.DateTime(1970, 1, 1))).TotalSeconds;

            var keys = new List<string>();
            foreach (var key in _body.Keys) {
                keys.Add(key);
            }
            keys.Add("timestamp");
            // Sorting gives the signed string and the body one key order, so the signature covers
            // the fields in the order they are sent.
            keys.Sort();

            var sign = new StringBuilder();
            var signedBody = new StringBuilder();
            for (int i = 0; i < keys.Count; i++) {
                if (i > 0) {
                    sign.Append("&");
                    signedBody.Append("&");
                }

                if (keys[i] == "timestamp") {
                    sign.Append("timestamp=" + unixTimestamp);
                    signedBody.Append("timestamp=" + unixTimestamp);
                }
                else {
                    // Spaces go out as %20 instead of +, and only the signed copy is lowercased:
                    // "A B" is sent as A%20B but signed as a%20b.
                    sign.Append(keys[i] + "=" + WWW.EscapeURL(_body[keys[i]]).Replace("+", "%20").ToLower());
                    signedBody.Append(keys[i] + "=" + WWW.EscapeURL(_body[keys[i]]).Replace("+", "%20"));
                }
            }

            // Two HMAC steps: a key built from a fixed prefix and the API key signs the timestamp,
            // and that hash then keys the signature over the joined fields.
            var resultA = new HMACSHA256(Encoding.UTF8.GetBytes("aldetor" + _apiKey)).ComputeHash(Encoding.UTF8.GetBytes(unixTimestamp.ToString()));
            var resultB = new HMACSHA256(resultA).ComputeHash(Encoding.UTF8.GetBytes(sign.ToString()));

            signedBody.Append("&auth=" + WWW.EscapeURL(System.Convert.ToBase64String(resultB)).Replace("+", "%20"));

            return Encoding.UTF8.GetBytes(signedBody.ToString());
        }

        public static bool CheckStatusCode(WWW _www)
        {
            var msg        = _www.responseHeaders;
            var containsKey = msg.ContainsKey("STATUS");
            // True only when the STATUS header holds " 200 " with spaces, as in "HTTP/1.1 200 OK";
            // a missing header gives false.
            var statusCodeEquals = containsKey && msg["STATUS"].Contains(" 200 ");
            
            return statusCodeEquals;
        }
    }
}
