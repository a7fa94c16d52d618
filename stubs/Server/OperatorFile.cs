// Stand-in for the game's backend: the messages an operator queues for the dev message and broadcast endpoints, a JSON
// file {"messages": [...]} given on the command line. It is read again at each request, so messages can be added
// while the server runs; a missing or unreadable file queues nothing.
using System;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Server
{
    public class OperatorFile
    {
        private string path;
        private string lastError;

        public OperatorFile(string _path)
        {
            path = _path;
        }

        /// <summary>
        /// The entries of the file's "messages" array (copies), or none.
        /// </summary>
        public JsonArray Messages()
        {
            JsonArray messages = new JsonArray();
            if (path == null || !File.Exists(path))
            {
                return messages;
            }
            try
            {
                JsonNode root = JsonNode.Parse(File.ReadAllText(path));
                JsonArray entries = root?["messages"] as JsonArray;
                if (entries != null)
                {
                    foreach (JsonNode entry in entries)
                    {
                        messages.Add(entry?.DeepClone());
                    }
                }
                lastError = null;
            }
            catch (Exception e) when (e is JsonException || e is IOException || e is InvalidOperationException)
            {
                if (lastError != e.Message)
                {
                    lastError = e.Message;
                    Console.Error.WriteLine("Cannot read " + path + ": " + e.Message);
                }
            }
            return messages;
        }

        /// <summary>
        /// When the file was last written, in unix seconds; 0 without a file.
        /// </summary>
        public int Written()
        {
            if (path == null || !File.Exists(path))
            {
                return 0;
            }
            return (int)new DateTimeOffset(File.GetLastWriteTimeUtc(path)).ToUnixTimeSeconds();
        }
    }
}
