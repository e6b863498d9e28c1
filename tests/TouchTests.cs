/*
 * Runs Jump_V1_Plugin's touch game through three rounds of PrepareTouchTargets and checks which
 * targets each round offers and which are scored at the end.
 */
using System.Collections.Generic;
using Xunit;

namespace CYTELOR.Plugins.Jump.Tests
{
    public class TouchTests
    {
        [Fact]
        public void TouchRoundsOfferTargetsScoreDrawnHitsAndDropExpiredOnes()
        {
            var plugin = new Jump_V1_Plugin();
            plugin.StartTouch(640, 480, 0, 0, 50, 3, 2, new List<string>() { "HandLeft" });

            List<TouchTarget> targets;
            plugin.PrepareTouchTargets(out targets);
            Assert.Equal(3, targets.Count);
            // The bounds are the 640 by 480 size less 50 on each side.
            Assert.All(targets, x => Assert.InRange(x.X, 50, 590));
            Assert.All(targets, x => Assert.InRange(x.Y, 50, 430));

            var hit = targets[0];
            // Marked both touched and drawn, this target is expected to leave the next round and
            // to be the only one scored.
            hit.IsTouched = true;
            hit.IsTouchedDrawed = true;
            var missed = targets[1];

            List<TouchTarget> next;
            plugin.PrepareTouchTargets(out next);
            Assert.Equal(3, next.Count);
            Assert.DoesNotContain(hit, next);
            Assert.Contains(missed, next);

            // The missed target, offered in two rounds, is dropped from the third, yet each round
            // still holds three.
            plugin.PrepareTouchTargets(out next);
            Assert.DoesNotContain(missed, next);
            Assert.Equal(3, next.Count);

            List<TouchTarget> scores;
            plugin.StopAndReadTouchData(out scores);
            Assert.Equal(new[] { hit }, scores);

            // Starting again and stopping at once gives no scores, so a new start keeps none of
            // the earlier hits.
            plugin.StartTouch(640, 480, 0, 0, 50, 3, 2, new List<string>() { "HandLeft" });
            plugin.StopAndReadTouchData(out scores);
            Assert.Empty(scores);
        }
    }
}
