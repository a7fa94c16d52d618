using System;
using System.IO;
using aldetor;
using aldetor.util;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    public class UtilTests
    {
        public UtilTests()
        {
            Engine.Reset();
            SceneManager.Register("a", () => { });
            SceneManager.Register("b", () => { });
            SceneManager.LoadScene("a");
        }

        [Fact]
        public void DataStreamGivesBackEveryValueWritten()
        {
            DateTime when = new DateTime(2020, 2, 29, 23, 59, 58, DateTimeKind.Utc).AddTicks(7);
            MemoryStream memory = new MemoryStream();
            DataStream writer = new DataStream(memory);
            writer.Write(-7);
            writer.Write("Ünïcode text");
            writer.Write((string)null);
            writer.Write(1e300);
            writer.Write(when);
            writer.Write(true);
            writer.Write(ulong.MaxValue);
            writer.Write((byte)200);
            writer.Write(0.25f);
            writer.Write(long.MinValue);
            foreach (object o in new object[] { false, 42, 1.5f, "x", when })
            {
                writer.WriteGenericObject(o);
            }

            DataStream reader = new DataStream(new MemoryStream(memory.ToArray()));
            Assert.Equal(-7, reader.ReadInt());
            Assert.Equal("Ünïcode text", reader.ReadString());
            Assert.Null(reader.ReadString());
            Assert.Equal(1e300, reader.ReadDouble());
            DateTime read = reader.ReadDateTime();
            Assert.Equal(when, read);
            Assert.Equal(DateTimeKind.Utc, read.Kind);
            Assert.True(reader.ReadBool());
            Assert.Equal(ulong.MaxValue, reader.ReadULong());
            Assert.Equal(200, reader.ReadByte());
            Assert.Equal(0.25f, reader.ReadFloat());
            Assert.Equal(long.MinValue, reader.ReadLong());
            Assert.Equal(new object[] { false, 42, 1.5f, "x", when }, new[] { reader.ReadGenericObject(), reader.ReadGenericObject(), reader.ReadGenericObject(), reader.ReadGenericObject(), reader.ReadGenericObject() });
            Assert.False(reader.CanRead);
        }

        [Fact]
        public void ADelayableTaskRunsEachFrameUntilItSaysItIsDone()
        {
            int calls = 0;
            GlobalTaskQueue.Instance.AddDelayableTask(new DelayableTaskQueue.DelayableTask(() => ++calls == 3));

            Engine.RunFrames(5);

            Assert.Equal(3, calls);
        }

        [Fact]
        public void InterSceneContextKeepsItsValuesThroughASceneLoad()
        {
            InterSceneContext.Instance.Set("CLEAR_SCENE_NEXT_SCENE", "b");
            AsyncOperation load = SceneManager.LoadSceneAsync("b");

            Engine.RunFrames(2);

            Assert.True(load.isDone);
            Assert.Equal("b", SceneManager.GetActiveScene().name);
            Assert.Equal("b", InterSceneContext.Instance.Get<string>("CLEAR_SCENE_NEXT_SCENE", null));
            Assert.False(InterSceneContext.Instance.Has<int>("CLEAR_SCENE_NEXT_SCENE"));
        }
    }
}
