/*
 * Checks Talletra's when rules on game objects in a loaded lane scene. It covers Stops on a
 * rolling ball, Hits between a club and one ball, GetsIn and GetsOutOf for box areas, and Changes
 * on a position with an And condition. Each test builds its objects and rule during LoadScene and
 * runs a few frames to settle. It then moves objects or sets velocities and counts how often the
 * rule's action ran.
 */
using Talletra.Flows;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace GolfMini.Tests
{
    /// <summary>When rules on game object subjects, written as the game writes them.</summary>
    public class WhenRuleTests : StandInTest
    {
        [Fact]
        public void StopsRunsOnceTheRollingBallComesToRestAndNotWhileItRestsOrRolls()
        {
            GameObject ball = null;
            int stops = 0;
            LoadScene("lane", () =>
            {
                ball = Ball("ball", Vector3.zero);
                SceneFlows().When(ball.Talletra()).Stops().Do(() => stops++).Execute();
            });
            // The ball rests through these frames and rolls through the next five, and neither
            // state counts as stopping.
            GameTest.RunFrames(3);
            ball.rigidbody.velocity = new Vector3(-1.5f, 0, 0);
            GameTest.RunFrames(5);
            Assert.Equal(0, stops);

            ball.rigidbody.velocity = Vector3.zero;
            // Stops fires once on the change from rolling to rest, and not again while the ball
            // stays at rest.
            GameTest.RunFrames(3);
            Assert.Equal(1, stops);
        }

        [Fact]
        public void HitsRunsOnTheClubsCollisionWithThatBallOnly()
        {
            GameObject club = null, ball = null, otherBall = null;
            int hits = 0;
            LoadScene("lane", () =>
            {
                club = Box("club", new Vector3(0, 0, 3), Vector3.one);
                ball = Ball("ball", Vector3.zero);
                otherBall = Ball("other ball", new Vector3(5, 0, 0));
                SceneFlows().NamedFlow("lane rules controller club hits ball flow")
                    .When(club.Talletra()).Hits(ball.Talletra())
                    .Do().Execute(() => hits++);
            });
            GameTest.RunFrames(3);
            // A club hit on the other ball doesn't match the rule's ball.
            PhysicsWorld.HitBall(club.collider, otherBall.collider, Vector3.zero);
            GameTest.RunFrames(3);
            Assert.Equal(0, hits);

            PhysicsWorld.HitBall(club.collider, ball.collider, new Vector3(0, 0, -2));
            // The action runs within HitBall itself, before any frame passes, and the following
            // frames don't repeat it.
            Assert.Equal(1, hits);
            GameTest.RunFrames(5);
            Assert.Equal(1, hits);
        }

        [Fact]
        public void GetsInAndGetsOutOfRunWhenTheBallCrossesTheAreaBounds()
        {
            GameObject ball = null;
            int inHole = 0, outOfArea = 0;
            LoadScene("lane", () =>
            {
                ball = Ball("ball", Vector3.zero);
                var hole = Box("hole", new Vector3(2, 0, 0), Vector3.one);
                // The ball starts inside the reset area and outside the hole, so the settling
                // frames count nothing.
                var resetArea = Box("reset area", Vector3.zero, new Vector3(6, 2, 2));
                var f = SceneFlows();
                f.When(ball.Talletra()).GetsIn(hole.Talletra()).Do().Execute(() => inHole++);
                f.When(ball.Talletra()).GetsOutOf(resetArea.Talletra()).Do().Execute(() => outOfArea++);
            });
            GameTest.RunFrames(2);
            Assert.Equal(0, inHole);
            Assert.Equal(0, outOfArea);

            // Taking the sizes as full widths, the hole spans x 1.5 to 2.5 and the reset area x -3
            // to 3. Moving to 2 enters the hole, 2.8 leaves it, 4 leaves the reset area, and 2
            // enters the hole again, giving 2 and 1. Coming back into the reset area counts
            // nothing.
            foreach (float x in new[] { 2f, 2.8f, 4f, 2f })
            {
                ball.transform.position = new Vector3(x, 0, 0);
                GameTest.RunFrames(1);
            }
            Assert.Equal(2, inHole);
            Assert.Equal(1, outOfArea);
        }

        [Fact]
        public void ChangesRunsOnEachNewPositionWhileTheAndConditionHolds()
        {
            GameObject anchor = null;
            bool inTransition = false;
            int changes = 0;
            LoadScene("lane", () =>
            {
                anchor = new GameObject("base anchor point");
                SceneFlows().NamedFlow("running cam progressive movement")
                    .When(anchor.Talletra().Position()).Changes()
                    .And(() => !inTransition)
                    .Do().Execute(() => changes++);
            });
            GameTest.RunFrames(2);
            // The count after the first frames serves as the baseline, so an initial reading
            // counted as a change doesn't matter, and three more still frames add nothing.
            int settled = changes;
            GameTest.RunFrames(3);
            Assert.Equal(settled, changes);

            anchor.transform.position = new Vector3(0, 0, 1);
            GameTest.RunFrames(3);
            Assert.Equal(settled + 1, changes);

            inTransition = true;
            anchor.transform.position = new Vector3(0, 0, 2);
            // While the And condition is false, a change runs nothing.
            GameTest.RunFrames(1);
            Assert.Equal(settled + 1, changes);
        }
    }
}
