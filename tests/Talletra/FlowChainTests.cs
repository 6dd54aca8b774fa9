/*
 * Checks how Talletra flows run over frames: chains whose steps follow one another with Then or
 * run side by side with And; waits by time, by condition or by event; moves, rotations and scales
 * toward fixed or live targets; and what happens when a flow is triggered again while it runs, or
 * when it throws. Each test builds its flows in the LoadScene callback, triggers SimpleEvents,
 * steps frames, and checks counters and timestamps taken from Time.time. Timing checks allow two
 * or three frames of lateness beyond the requested wait, never earliness.
 */
using System;
using Talletra.Flows;
using UnityEngine;
using Xunit;

namespace GolfMini.Tests
{
    /// <summary>Then/And chains: waits, moves and rotations that finish over frames, and reentrance.</summary>
    public class FlowChainTests : StandInTest
    {
        [Fact]
        public void WaitForHoldsTheNextStepUntilItsTimeHasPassed()
        {
            var ballStops = new SimpleEvent("ball stops");
            var startHint = new SimpleEvent("start swing hint");
            float stoppedAt = -1, resetAt = -1, hintAt = -1;
            LoadScene("lane", () =>
            {
                var f = SceneFlows();
                // A first step with no wait runs inside Trigger itself, so stoppedAt equals the
                // time of the trigger.
                f.When(ballStops).Do().Execute(() => stoppedAt = Time.time)
                    .Then().Do().WaitFor(100).Milliseconds()
                    .Then().Do().Execute(() => resetAt = Time.time);
                // Here the wait sits on the When, so even the first step is delayed by 0.45 s.
                f.When(startHint).WaitFor(0.45f).Seconds()
                    .Then().Do(() => hintAt = Time.time).Execute();
            });
            float triggeredAt = Time.time;
            ballStops.Trigger();
            startHint.Trigger();
            Assert.Equal(triggeredAt, stoppedAt);
            GameTest.RunFrames(5);
            // Five frames are shorter than the 100 ms wait, so the second step has not run yet.
            Assert.Equal(-1, resetAt);

            RunUntil(() => resetAt >= 0 && hintAt >= 0);
            Assert.InRange(resetAt - triggeredAt, 0.1f, 0.1f + 2 * Time.deltaTime);
            Assert.InRange(hintAt - triggeredAt, 0.45f, 0.45f + 2 * Time.deltaTime);
        }

        [Fact]
        public void WaitUntilEndsWhenItsConditionHoldsOrOnItsTimeOut()
        {
            var reset = new SimpleEvent("club swing reset");
            bool settled = false;
            int timeouts = 0, finished = 0;
            LoadScene("lane", () =>
            {
                // The chain waits 1 ms, then waits for settled to hold; after 1.5 s it gives up,
                // calls the timeout action and goes on to the last step.
                SceneFlows().Context().NamedFlow("club swing reset").When(reset).Do().Execute(() => { })
                    .Then().Do().WaitFor(1).Milliseconds()
                    .Then().Do().WaitUntil(() => settled).WithTimeOut(1.5f, () => timeouts++)
                    .Then().Do().Execute(() => finished++);
            });
            reset.Trigger();
            GameTest.RunFrames(30);
            // Thirty frames with settled false do not finish the chain, but once it is set the
            // chain gets through within one frame.
            Assert.Equal(0, finished);
            settled = true;
            GameTest.RunFrames(1);
            Assert.Equal(1, finished);

            settled = false;
            reset.Trigger();
            // RunUntil's result, checked against 1.5 s, shows the second run ended on the timeout;
            // the timeout action ran once and the chain still reached its last step.
            Assert.InRange(RunUntil(() => finished == 2), 1.5f, 1.5f + 3 * Time.deltaTime);
            Assert.Equal(1, timeouts);
        }

        [Fact]
        public void WaitUntilAnEventReleasesOnlyOnAnOccurrenceAfterTheChainReachedIt()
        {
            var initLevel = new SimpleEvent("init level");
            var initCamFinished = new SimpleEvent("init cam finished");
            int ready = 0;
            LoadScene("lane", () =>
            {
                SceneFlows().NamedFlow("init level flow").When(initLevel)
                    .Do().WaitFor(100).Milliseconds()
                    .Then().Do().WaitUntil(initCamFinished)
                    .Then().Do().Execute(() => ready++);
            });
            initLevel.Trigger();
            // This occurrence comes while the chain is still in its 100 ms wait, so it is not
            // remembered.
            initCamFinished.Trigger();
            GameTest.RunFrames(12);
            Assert.Equal(0, ready);

            initCamFinished.Trigger();
            // An occurrence after the chain has reached WaitUntil releases it at once, inside
            // Trigger.
            Assert.Equal(1, ready);
        }

        [Fact]
        public void MoveAndRotateFollowTheirLiveTargetsOverTheirDurationsAndTheRunLastsUntilBothEnd()
        {
            var trigger = new SimpleEvent("running cam");
            GameObject cam = null, hittingCam = null;
            float doneAt = -1;
            int done = 0;
            LoadScene("lane", () =>
            {
                cam = new GameObject("main camera");
                hittingCam = new GameObject("hitting mode camera");
                hittingCam.transform.position = new Vector3(0, 2, -4);
                hittingCam.transform.rotation = Quaternion.Euler(20, 90, 0);
                var mainCamera = cam.Talletra();
                // The move lasts 700 ms and the rotation 1400 ms; And runs them together and the
                // last Then waits for both. Both targets are read through lambdas, so a change to
                // hittingCam during the run is followed.
                SceneFlows().When(trigger).Do().Execute(() => { })
                    .Then().Do(mainCamera).Move().ToPosition(() => hittingCam.transform.position, true).WithDuration(700.ms())
                    .And(mainCamera).Do().Rotate().ToRotation(() => hittingCam.transform.rotation, true).WithDuration(1400.ms())
                    .Then().Do().Execute(() => { done++; doneAt = Time.time; });
            });
            float start = Time.time;
            trigger.Trigger();
            RunUntil(() => Time.time - start >= 0.35f);
            float travelled = cam.transform.position.magnitude;
            // Halfway through the move the camera has left the origin but is still more than 0.5
            // short of the target.
            Assert.InRange(travelled, 0.5f, hittingCam.transform.position.magnitude - 0.5f);
            hittingCam.transform.position = new Vector3(1, 2, -4);

            RunUntil(() => Time.time - start >= 0.75f);
            // At 0.75 s the 700 ms move is over and the camera sits at the new target (1, 2, -4),
            // not the old one, while the rotation is still under way.
            Assert.True((cam.transform.position - new Vector3(1, 2, -4)).magnitude < 1e-4f);
            Assert.True(Quaternion.Angle(cam.transform.rotation, hittingCam.transform.rotation) > 1f);
            Assert.Equal(0, done);
            // The run lasts until both branches end: a trigger now is dropped.
            trigger.Trigger();

            // done comes at about 1.4 s, when the longer branch ends; 90 more frames leave it at
            // 1, so the trigger sent during the run never started a second run.
            RunUntil(() => done > 0);
            Assert.InRange(doneAt - start, 1.4f, 1.4f + 3 * Time.deltaTime);
            Assert.True(Quaternion.Angle(cam.transform.rotation, hittingCam.transform.rotation) < 0.1f);
            GameTest.RunFrames(90);
            Assert.Equal(1, done);
        }

        [Fact]
        public void MoveRotateAndScaleWithAZeroDurationJumpToTheirTargets()
        {
            var trigger = new SimpleEvent("init cam");
            GameObject cam = null;
            int done = 0;
            LoadScene("lane", () =>
            {
                cam = new GameObject("main camera");
                var mainCamera = cam.Talletra();
                // With zero durations, move, rotate and scale land exactly on their values and the
                // following step still runs.
                SceneFlows().When(trigger).Do(mainCamera).Move().ToPosition(new Vector3(0, 2, -4)).WithDuration(0.ms())
                    .And(mainCamera).Do().Rotate().ToRotation(Quaternion.Euler(20, 90, 0)).WithDuration(0.ms())
                    .And(mainCamera).Do().Scale().ToValue(new Vector3(2, 2, 2)).WithDuration(0.ms())
                    .Then().Do().Execute(() => done++);
            });
            trigger.Trigger();
            RunUntil(() => done > 0);
            Assert.Equal(new Vector3(0, 2, -4), cam.transform.position);
            Assert.True(Quaternion.Angle(cam.transform.rotation, Quaternion.Euler(20, 90, 0)) < 0.1f);
            Assert.Equal(new Vector3(2, 2, 2), cam.transform.localScale);
        }

        [Fact]
        public void AFlowRetriggeredWhileRunningIsDroppedByDefaultAndRunsAgainWithStack()
        {
            var dropStart = new SimpleEvent("drop hint");
            var stackStart = new SimpleEvent("stack hint");
            int dropRuns = 0, stackRuns = 0;
            LoadScene("lane", () =>
            {
                var f = SceneFlows();
                // Default reentrance: a trigger sent from inside its own run is dropped, so this
                // flow runs once per outside trigger.
                f.Context().NamedFlow("Reset swing hint").When(dropStart).WaitFor(100).Milliseconds()
                    .Then().Do(() => { if (++dropRuns < 3) dropStart.Trigger(); }).Execute();
                var builder = f.Context().NamedFlow("Reset swing hint");
                // Stack is set on this builder only: the trigger sent during a run is kept and
                // starts a new run afterwards, three runs in all.
                builder.Config.ReentranceMode = ReentranceMode.Stack;
                builder.When(stackStart).WaitFor(100).Milliseconds()
                    .Then().Do(() => { if (++stackRuns < 3) stackStart.Trigger(); }).Execute();
            });
            dropStart.Trigger();
            stackStart.Trigger();
            GameTest.RunFrames(60);
            // Sixty frames cover the stacking flow's three 100 ms runs; the dropping flow ran
            // once.
            Assert.Equal(1, dropRuns);
            Assert.Equal(3, stackRuns);

            dropStart.Trigger();
            GameTest.RunFrames(20);
            // A new outside trigger runs the dropping flow again, so the dropped trigger did not
            // leave it stuck.
            Assert.Equal(2, dropRuns);
        }

        [Fact]
        public void AFlowThatTriggersItsOwnEventAgainCanThenAddAFlowOnIt()
        {
            var levelReady = new SimpleEvent("level ready");
            int runs = 0, added = 0;
            LoadScene("lane", () =>
            {
                var f = SceneFlows();
                f.When(levelReady).Do(() =>
                {
                    if (++runs > 1) return;
                    levelReady.Trigger();
                    // The flow added during the run does not fire for the trigger in progress; it
                    // fires once for the next outside trigger.
                    f.When(levelReady).Do(() => added++).Execute();
                }).Execute();
            });
            levelReady.Trigger();
            levelReady.Trigger();
            Assert.Equal(1, added);
        }

        [Fact]
        public void AFlowWhoseActionThrowsCanRunAgain()
        {
            var hit = new SimpleEvent("club hits ball");
            int runs = 0;
            LoadScene("lane", () =>
            {
                SceneFlows().NamedFlow("club hits ball").When(hit).Do().Execute(() =>
                {
                    if (++runs == 1) throw new InvalidOperationException("first run fails");
                });
            });
            // The exception comes out of Trigger, yet the flow is not left running: the next
            // trigger runs it again.
            Assert.Throws<InvalidOperationException>(() => hit.Trigger());
            hit.Trigger();
            Assert.Equal(2, runs);
        }
    }
}
