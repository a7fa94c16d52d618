using System;
using System.Threading;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public static class FrameLoop
    {
        // Runs frames until the condition holds, giving the network time between frames.
        public static void RunUntil(Func<bool> condition, int maxFrames = 3000)
        {
            for (int i = 0; i < maxFrames && !condition(); i++)
            {
                Engine.Frame();
                Thread.Sleep(1);
            }
            Assert.True(condition(), "condition not reached within " + maxFrames + " frames");
        }

        // Runs frames until the condition holds, bounded by wall-clock time: for waits on the server, whose
        // answers the game spaces by real seconds, not by frames.
        public static void RunUntil(Func<bool> condition, TimeSpan within)
        {
            DateTime end = DateTime.UtcNow + within;
            while (DateTime.UtcNow < end && !condition())
            {
                Engine.Frame();
                Thread.Sleep(1);
            }
            Assert.True(condition(), "condition not reached within " + within.TotalSeconds + " s");
        }
    }
}
