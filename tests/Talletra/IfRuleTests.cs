/*
 * Checks the If rules that lane flows use to notice a ball at rest, in a hole or touching a
 * border, and the ForTheFirstTimeSince gate that lets a rule fire once per club hit. Scenes are
 * built from boxes and a ball in the LoadScene callback. The ball is moved by setting its velocity
 * or position, or is hit with PhysicsWorld.HitBall, and frames are stepped until a rule's counter
 * changes.
 */
using Talletra.Flows;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace GolfMini.Tests
{
    /// <summary>If rules (Is/Isnt In, Moving, Touching) and the ForTheFirstTimeSince gate, as the lane rules use them.</summary>
    public class IfRuleTests : StandInTest
    {
        [Fact]
        public void StopRulesTellABallAtRestInTheHoleFromOneAtRestOutsideOnceAHitEnablesThem()
        {
            GameObject club = null, ball = null;
            int stoppedOut = 0, stoppedIn = 0;
            LoadScene("lane", () =>
            {
                club = Box("club", new Vector3(-3, 0, 0), Vector3.one);
                ball = Ball("ball", Vector3.zero);
                var hole = Box("hole", new Vector3(4, 0, 0), Vector3.one);
                var f = SceneFlows();
                var resetBallFlows = f.Context("reset ball flows");
                // The reset rules start disabled so the ball resting at the start is not counted;
                // the club's hit on the ball enables their context.
                resetBallFlows.Config.FlowExecution.Enabled = false;
                f.When(club.Talletra()).Hits(ball.Talletra())
                    .Do().Execute(() => resetBallFlows.Config.FlowExecution.Enabled = true);
                resetBallFlows.NamedFlow("ball stops out of hole")
                    .If(ball.Talletra()).Isnt().Moving().And().Isnt().In(hole.Talletra())
                    .Do().Execute(() => stoppedOut++);
                resetBallFlows.NamedFlow("ball on logical plateau detection")
                    .If(ball.Talletra()).Is().In(hole.Talletra()).And(ball.Talletra()).Isnt().Moving()
                    .Do().Execute(() => stoppedIn++);
            });
            GameTest.RunFrames(3);
            Assert.Equal(0, stoppedOut);

            PhysicsWorld.HitBall(club.collider, ball.collider, new Vector3(3, 0, 0));
            // The ball stops short of the hole, whose unit box spans x 3.5 to 4.5, so only the
            // out-of-hole rule fires, and only once although the ball rests for two frames.
            RunUntil(() => ball.transform.position.x > 1.5f);
            ball.rigidbody.velocity = Vector3.zero;
            GameTest.RunFrames(2);
            Assert.Equal(1, stoppedOut);
            Assert.Equal(0, stoppedIn);

            ball.rigidbody.velocity = new Vector3(3, 0, 0);
            // Moving inside the hole does not count; the in-hole rule waits for the ball to stop
            // there.
            RunUntil(() => ball.transform.position.x > 3.7f);
            GameTest.RunFrames(3);
            Assert.Equal(0, stoppedIn);
            ball.rigidbody.velocity = Vector3.zero;
            GameTest.RunFrames(2);
            Assert.Equal(1, stoppedIn);
            // The out-of-hole rule has not run again now that the ball rests in the hole.
            Assert.Equal(1, stoppedOut);
        }

        [Fact]
        public void TouchingHoldsFromCollisionEnterToExitWithThatObjectOnly()
        {
            GameObject ball = null;
            int touches = 0;
            LoadScene("lane", () =>
            {
                ball = Ball("ball", Vector3.zero);
                var border = Box("border", new Vector3(3, 0, 0), new Vector3(1, 4, 4));
                Box("post", new Vector3(-3, 0, 0), new Vector3(1, 4, 4));
                // Only contact with the border counts; the post on the other side never fires the
                // rule.
                SceneFlows().If(ball.Talletra()).Is().Touching(border.Talletra()).Do().Execute(() => touches++);
            });
            ball.rigidbody.velocity = new Vector3(-3, 0, 0);
            RunUntil(() => ball.transform.position.x < -2.2f);
            Assert.Equal(0, touches);

            ball.rigidbody.velocity = new Vector3(3, 0, 0);
            RunUntil(() => ball.transform.position.x > 2.2f);
            GameTest.RunFrames(5);
            // Five frames of lasting contact still count as one touch.
            Assert.Equal(1, touches);

            ball.rigidbody.velocity = new Vector3(-3, 0, 0);
            // Leaving the border ends the contact, so coming back counts as a second touch.
            RunUntil(() => ball.transform.position.x < 1f);
            ball.rigidbody.velocity = new Vector3(3, 0, 0);
            RunUntil(() => ball.transform.position.x > 2.2f);
            Assert.Equal(2, touches);
        }

        [Fact]
        public void ForTheFirstTimeSinceLetsARuleRunOnceBetweenHits()
        {
            GameObject club = null, ball = null;
            var passedThrough = new SimpleEvent("hole path passed through");
            int holed = 0, passed = 0;
            LoadScene("lane", () =>
            {
                club = Box("club", new Vector3(-5, 0, 0), Vector3.one);
                ball = Ball("ball", Vector3.zero);
                var hole = Box("hole", new Vector3(3, 0, 0), Vector3.one);
                var f = SceneFlows();
                // This rule needs the ball in the hole at a speed below 0.8, and fires only once
                // since the last club hit; before any hit the gate is open.
                f.NamedFlow("ball in hole detection flow")
                    .If(ball.Talletra()).Is().In(hole.Talletra()).And(ball.Talletra().Speed())
                    .Is().SmallerThan(0.8f)
                    .ForTheFirstTimeSince(club.Talletra()).Hit(ball.Talletra())
                    .Do().Execute(() => holed++);
                f.NamedFlow("hole path based hole detection")
                    .When(passedThrough).ForTheFirstTimeSince(club.Talletra()).Hit(ball.Talletra())
                    .Do().Execute(() => passed++);
            });
            ball.rigidbody.velocity = new Vector3(2, 0, 0);
            // Entering the hole at speed 2 is too fast; the rule fires only once the ball stops
            // there.
            RunUntil(() => ball.transform.position.x > 3f);
            Assert.Equal(0, holed);
            ball.rigidbody.velocity = Vector3.zero;
            GameTest.RunFrames(2);
            Assert.Equal(1, holed);
            passedThrough.Trigger();
            Assert.Equal(1, passed);

            // Taking the ball out and back in, plus another passage event, fires neither rule,
            // because no hit has come since they last ran.
            ball.transform.position = Vector3.zero;
            GameTest.RunFrames(2);
            ball.transform.position = new Vector3(3, 0, 0);
            GameTest.RunFrames(2);
            passedThrough.Trigger();
            Assert.Equal(1, holed);
            Assert.Equal(1, passed);

            // A hit with no impulse is enough to reopen both gates; the second passage event after
            // it is not counted.
            PhysicsWorld.HitBall(club.collider, ball.collider, Vector3.zero);
            ball.transform.position = Vector3.zero;
            GameTest.RunFrames(2);
            ball.transform.position = new Vector3(3, 0, 0);
            GameTest.RunFrames(2);
            passedThrough.Trigger();
            passedThrough.Trigger();
            Assert.Equal(2, holed);
            Assert.Equal(2, passed);
        }
    }
}
