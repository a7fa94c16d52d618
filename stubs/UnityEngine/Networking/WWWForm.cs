// Stand-in for Unity's WWWForm: text fields sent url-encoded by WWW.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public class WWWForm
    {
        private readonly List<string> fieldNames = new List<string>();
        private readonly List<byte[]> fieldValues = new List<byte[]>();

        // As Unity, the value is taken as UTF-8 bytes (a null value throws ArgumentNullException).
        public void AddField(string fieldName, string value)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(value);
            fieldNames.Add(fieldName);
            fieldValues.Add(bytes);
        }

        // name=value pairs joined by '&', names and values escaped by Unity's URL rule (WWW.EscapeURL).
        internal byte[] Encode()
        {
            List<byte> output = new List<byte>();
            for (int i = 0; i < fieldNames.Count; i++)
            {
                if (i > 0)
                {
                    output.Add((byte)'&');
                }
                output.AddRange(WWW.UrlEncode(Encoding.UTF8.GetBytes(fieldNames[i])));
                output.Add((byte)'=');
                output.AddRange(WWW.UrlEncode(fieldValues[i]));
            }
            return output.ToArray();
        }
    }
}
