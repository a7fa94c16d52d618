/*
 * Tests NetworkQueue against a LocalServer. Queued requests are sent one at a time under the path
 * of the queue's base URL, and their callbacks fire in order, even across a scene load. A 504
 * answer is retried before any later request, only after a delay. The constructor resets the
 * engine and registers two empty scenes, then loads "a", so a test can switch to "b".
 */
using System.Collections.Generic;
using System.Linq;
using aldetor;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    public class NetworkQueueTests
    {
        public NetworkQueueTests()
        {
            Engine.Reset();
            SceneManager.Register("a", () => { });
            SceneManager.Register("b", () => { });
            SceneManager.LoadScene("a");
        }

        [Fact]
        public void RequestsGoOutOneByOneInOrderAndSurviveASceneLoad()
        {
            using LocalServer server = new LocalServer(path => (200, "reply " + path));
            // The expected answers below show each request reaching this local server, with the
            // queue URL's path "/live" placed before the request path.
            WWW.BackendUrl = server.Url;
            NetworkQueue queue = new NetworkQueue("https://api.backend.example/live");
            NetworkQueueManager.Instance.AddQueue(queue);
            List<string> answers = new List<string>();
            queue.QueueRequest("/v2/first", new Dictionary<string, string> { { "sid", "1" } }, (status, body) => answers.Add(status + " " + body));
            queue.QueueRequest("/v2/second", null, (status, body) => answers.Add(status + " " + body));
            // The scene load comes after both requests are queued, so the test checks that the
            // pending requests outlive it.
            SceneManager.LoadScene("b");

            FrameLoop.RunUntil(() => answers.Count == 2);

            Assert.Equal(new[] { "200 reply /live/v2/first", "200 reply /live/v2/second" }, answers);
        }

        [Fact]
        public void AGatewayTimeoutIsRetriedFirstAfterTheDelay()
        {
            int calls = 0;
            using LocalServer server = new LocalServer(path => path.EndsWith("first") && calls++ == 0 ? (504, "") : (200, path));
            WWW.BackendUrl = server.Url;
            NetworkQueue queue = new NetworkQueue("https://api.backend.example/live");
            NetworkQueueManager.Instance.AddQueue(queue);
            List<string> answers = new List<string>();
            queue.QueueRequest("/first", null, (status, body) => answers.Add(body));
            queue.QueueRequest("/second", null, (status, body) => answers.Add(body));

            // Waiting for exactly one server hit first lets the failed attempt happen before the
            // test waits for both callbacks.
            FrameLoop.RunUntil(() => server.Requests.Count == 1);
            FrameLoop.RunUntil(() => answers.Count == 2);

            // Three hits in this order show that the second request was held back until the
            // retried first one went through.
            Assert.Equal(new[] { "/live/first", "/live/first", "/live/second" }, server.Requests.ToArray());
            Assert.Equal(new[] { "/live/first", "/live/second" }, answers);
            // Game time of at least ten seconds shows the retry waited out its delay rather than
            // resending at once.
            Assert.True(Time.time >= 10f);
        }
    }
}
