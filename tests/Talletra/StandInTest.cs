using System;
using System.Collections.Generic;
using Talletra;
using Talletra.Flows;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace GolfMini.Tests
{
    /// <summary>
    /// Each test starts on a reset stand-in player; an error or exception Unity would log while it
    /// runs (e.g. thrown from a flow inside a message) fails the test.
    /// </summary>
    public abstract class StandInTest : IDisposable
    {
        private readonly List<string> _errors = new List<string>();
        private readonly Action<string, LogType> _previousOutput;

        protected StandInTest()
        {
            Player.Reset();
            _previousOutput = Player.LogOutput;
            Player.LogOutput = (line, type) =>
            {
                if (type == LogType.Error || type == LogType.Exception) _errors.Add(line);
            };
        }

        public void Dispose()
        {
            Player.LogOutput = _previousOutput;
            Player.Reset();
            Assert.Empty(_errors);
        }

        /// <summary>Registers build as the scene name, loads it and runs its first frame.</summary>
        protected static void LoadScene(string name, Action build)
        {
            Player.RegisterScene(name, build);
            Application.LoadLevel(name);
            Player.Frame();
        }

        /// <summary>The scene's flow builder, made as LevelConfiguration makes it.</summary>
        protected static FlowBuilder SceneFlows()
        {
            var dispatcher = TalletraContainer.GetScriptInstance<MonoBehaviourEventDispatcher>();
            return new FlowBuilder(dispatcher, new CollisionDetector(), new UnityTimeProvider());
        }


        /// <summary>Runs frames until done holds (at most maxSeconds); returns the unscaled seconds it took.</summary>
        protected static float RunUntil(Func<bool> done, float maxSeconds = 5f)
        {
            float start = Time.unscaledTime;
            while (!done())
            {
                Assert.True(Time.unscaledTime - start < maxSeconds, "condition not reached in time");
                Player.Frame();
            }
            return Time.unscaledTime - start;
        }

        protected static GameObject Ball(string name, Vector3 position)
        {
            var ball = new GameObject(name);
            ball.transform.position = position;
            ball.AddComponent<SphereCollider>();
            ball.AddComponent<Rigidbody>();
            return ball;
        }

        protected static GameObject Box(string name, Vector3 position, Vector3 size)
        {
            var box = new GameObject(name);
            box.transform.position = position;
            box.AddComponent<BoxCollider>().size = size;
            return box;
        }
    }
}
