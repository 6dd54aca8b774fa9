/*
 * Checks how Talletra's scene-bound helpers behave as scenes load. It covers SceneEvent
 * subscriptions that belong to the loaded scene, replay of a past invocation to late subscribers,
 * delayed calls timed on unscaled time, a repeater that survives scene loads, and IntObservable
 * change notifications. Timing checks accept a window from the exact delay up to one
 * Player.FrameStep later, since callbacks run on frame boundaries.
 */
using System.Collections.Generic;
using Talletra;
using Talletra.PubSub;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace GolfMini.Tests
{
    /// <summary>Scene events, delayed and repeated invokers across scene loads, and IntObservable changes.</summary>
    public class SceneLifetimeTests : StandInTest
    {
        [Fact]
        public void SceneEventDropsTheSubscriptionsOfAnUnloadedScene()
        {
            var laneFinished = new SceneEvent(auto: false);
            var calls = new List<string>();
            // This subscription is made during the lane 1 load, so it belongs to that scene.
            LoadScene("lane 1", () => laneFinished.Subscribe(() => calls.Add("lane 1")));
            laneFinished.Invoke();
            LoadScene("lane 2", () => laneFinished.Subscribe(() => calls.Add("lane 2")));
            laneFinished.Invoke();
            // Loading lane 2 dropped lane 1's subscription, so the second Invoke reaches only lane
            // 2, giving two entries instead of three.
            Assert.Equal(new[] { "lane 1", "lane 2" }, calls);
        }

        [Fact]
        public void OnlyAProcessPastEventsSceneEventReplaysItsLastInvocationToALateSubscriber()
        {
            var progress = new SceneEvent<int>(processPastEvents: true);
            var imagesToDownload = new SceneEvent<int>(processPastEvents: false);
            var seen = new List<string>();
            LoadScene("startup", () => { });
            progress.Invoke(40);
            imagesToDownload.Invoke(7);
            // Only the processPastEvents event replays its last value, 40, to this late
            // subscriber, and the 7 is not replayed.
            progress.Subscribe(p => seen.Add("progress " + p));
            imagesToDownload.Subscribe(n => seen.Add("images " + n));
            Assert.Equal(new[] { "progress 40" }, seen);

            progress.Invoke(60);
            imagesToDownload.Invoke(3);
            Assert.Equal(new[] { "progress 40", "progress 60", "images 3" }, seen);
        }

        [Fact]
        public void DelayedMethodInvokerCountsUnscaledTimeAndOnlyItsPersistentDispatcherOutlivesTheScene()
        {
            DelayedMethodInvoker instanceInvoker = null, persistentInvoker = null;
            LoadScene("startup", () =>
            {
                // One invoker uses the scene's dispatcher and the other the persistent one, and
                // only the second keeps running after the next load.
                instanceInvoker = new DelayedMethodInvoker(TalletraContainer.GetScriptInstance<MonoBehaviourEventDispatcher>());
                persistentInvoker = new DelayedMethodInvoker(TalletraContainer.GetPersistentScriptInstance<MonoBehaviourEventDispatcher>());
            });
            float pausedAt = -1, persistentAt = -1;
            int sceneCalls = 0;
            float start = Time.unscaledTime;
            instanceInvoker.InvokeLater(() => pausedAt = Time.unscaledTime, 0.3f);
            // With the time scale at zero the 0.3 s delay still elapses, because it is measured in
            // unscaled time.
            Time.timeScale = 0;
            RunUntil(() => pausedAt >= 0);
            Assert.InRange(pausedAt - start, 0.3f - Tolerance, 0.3f + Player.FrameStep + Tolerance);

            Time.timeScale = 1;
            start = Time.unscaledTime;
            instanceInvoker.InvokeLater(() => sceneCalls++, 0.5f);
            persistentInvoker.InvokeLater(() => persistentAt = Time.unscaledTime, 0.5f);
            // Six frames pass before the shop load. The zero count asserted below needs them to
            // span less than 0.5 s, so that the scene-bound call is dropped with its scene instead
            // of running.
            GameTest.RunFrames(6);
            LoadScene("shop", () => { });
            GameTest.RunFrames(60);
            Assert.InRange(persistentAt - start, 0.5f - Tolerance, 0.5f + Player.FrameStep + Tolerance);
            Assert.Equal(0, sceneCalls);
        }

        [Fact]
        public void UnityPersistenInvokerRepeatsOnItsIntervalAcrossSceneLoadsUntilStopped()
        {
            LoadScene("startup", () => { });
            var repeater = new UnityPersistenInvoker();
            var calls = new List<float>();
            float start = Time.unscaledTime;
            // Runs every second, and the load at 1.5 s doesn't stop it. Stopping at 3.5 s leaves
            // calls near 1, 2 and 3 s, with none during the 120 frames after.
            int id = repeater.Repeat(() => calls.Add(Time.unscaledTime - start), 1, -1, "health check");
            RunUntil(() => Time.unscaledTime - start > 1.5f);
            LoadScene("lane", () => { });
            RunUntil(() => Time.unscaledTime - start > 3.5f);
            repeater.StopRepeat(id);
            GameTest.RunFrames(120);

            Assert.Equal(3, calls.Count);
            for (int i = 0; i < 3; i++)
                Assert.InRange(calls[i], i + 1f - Tolerance, i + 1f + Player.FrameStep + Tolerance);
        }

        [Fact]
        public void IntObservableOnChangeHearsEachNewValueOnly()
        {
            var strokeNumber = new IntObservable(1, "CurrentPlayerStrokeNumber");
            var seen = new List<int>();
            int label = 0;
            strokeNumber.OnChange(v => seen.Add(v));
            // Passing true also calls the handler at once with the current value, 1, while the
            // one-argument form waits for a change.
            strokeNumber.OnChange(v => label = v, true);
            Assert.Empty(seen);
            Assert.Equal(1, label);

            // Setting the same value 1 notifies nobody. The ++ then gives 2 and the + 3 gives 5,
            // each a notification, and SetValue(5) repeats the value and adds none, so seen ends
            // as [2, 5].
            strokeNumber.SetValue(1);
            strokeNumber++;
            strokeNumber = strokeNumber + 3;
            strokeNumber.SetValue(5);
            Assert.Equal(new[] { 2, 5 }, seen);
            Assert.Equal(5, label);
        }

        /// <summary>
        /// Allows for float rounding at both ends of the timing windows.
        /// </summary>
        private const float Tolerance = 1e-3f;
    }
}
