/*
 * Checks the tower rules through the Play helpers: each test calls Play.Load to get a fresh scene
 * with a fixed random seed and, unless asked otherwise, wiped prefs. It then runs frames and reads
 * state from the shared static Crane and Game instances. These instances and Play.Output are
 * static, so the tests rely on running one at a time, which the assembly attribute in Play.cs
 * sets. Drop tests call Play.Straight first so that each Drop lands at an exact x offset from the
 * top block.
 */
using UnityEngine;
using VALRINIA.BlockTower;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The rules that the jobs rest on, related cases grouped.
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public void AverageOffsetAddsSubtractsTurnsAndUndoes()
        {
            Play.Load();
            Play.Frames(1);
            BlockCrane crane = Play.Crane;

            // The calls of 30 right and then 10 right add up to 40 in the same direction.
            Assert.True(crane.CalculateAvgBlockOffset(Vector3.right, 30, null, false, true));
            Assert.True(crane.CalculateAvgBlockOffset(Vector3.right, 10, null));
            Assert.Equal(40, crane.currentBlockOffset);

            crane.CalculateAvgBlockOffset(Vector3.left, 50, null);              // Turns past zero
            // Subtracting 50 left from 40 right leaves 10 and flips the direction to left.
            Assert.Equal((10f, Vector3.left), (crane.currentBlockOffset, crane.currentBlockOffsetDirection));

            crane.CalculateAvgBlockOffset(Vector3.left, 30, null, true);        // Undoes past zero
            // Undoing 30 left from 10 left adds 30 to the right side, so -10 + 30 gives 20 right.
            Assert.Equal((20f, Vector3.right), (crane.currentBlockOffset, crane.currentBlockOffsetDirection));
            crane.CalculateAvgBlockOffset(Vector3.left, 5, null, true);
            // Undoing 5 left adds 5 to the right-facing 20, which gives 25.
            Assert.Equal(25, crane.currentBlockOffset);

            // Adding 40 more to the right makes the call return false.
            Assert.False(crane.CalculateAvgBlockOffset(Vector3.right, 40, null));
            Assert.True(Play.Game.gameActive);                                  // No placed block, nothing dropped
        }

        [Fact]
        public void DropBlocksTakesOneMoreBlockPerExtraMisalignmentAndStopsAtTheGround()
        {
            Play.Load();
            Play.Straight();
            Play.Drop();
            Play.Drop(0.7f);
            Play.Drop(-0.7f);
            Play.Drop(0.7f);
            // Alternating drops of ±0.7 keep every block, so four blocks stand.
            Assert.Equal(4, Play.Crane.totalHeight);

            Play.Drop(-1.6f);                                       // 80%: 30 over the maximum
            Play.Frames(2);
            // The height falls from 4 to 1, and the score follows it.
            Assert.Equal(1, Play.Crane.totalHeight);
            Assert.Equal(1, Play.Game.currentScore);

            // After a fresh load, a single 1.2 miss removes both blocks and leaves the ground as
            // the top.
            Play.Load();
            Play.Straight();
            Play.Drop();
            Play.Drop(1.2f);
            Play.Frames(2);
            Assert.Equal(Play.Game.Ground, Play.Crane.highestBlock);
            Assert.Equal(0, Play.Crane.totalHeight);
            Assert.Null(Play.Crane.lowestBlock);
        }

        [Fact]
        public void ABlockThatHitsALowerBlockEndsTheRound()
        {
            Play.Load();
            Play.Straight();
            Play.Drop();
            Play.Drop(0.9f);
            Transform block = Play.WaitForBlock().transform;
            block.position = new Vector3(-1.5f, block.position.y, 0);  // Misses the top block, meets the one below
            // Passing true to RunFrame makes this frame the tap, just as Play.Drop does.
            PlayerLoop.RunFrame(Play.FrameTime, true);
            while (Play.Game.gameActive)
                Play.Frames(1);

            Assert.True(block.position.y > Play.Game.Ground.position.y + 1);    // Ended there, not on the ground
            // The height stays 2, so the block that hit lower counted for nothing.
            Assert.Equal(2, Play.Crane.totalHeight);
            Assert.Contains("[sound] Bad", Play.Output.ToString());
        }

        [Fact]
        public void AddBlockHeightQueuesOneScrollPerBlockAndScrollsBackForLostHeight()
        {
            Play.Load();
            Play.Frames(1);
            BlockCrane crane = Play.Crane;
            Transform ground = Play.Game.Ground;

            crane.AddBlockHeight(1, ground);                        // Up to WorldMoveOffset: no scroll
            Play.Seconds(1);
            Assert.Equal(0, ground.position.y, 3);

            // Two blocks above the offset scroll the ground down by two units in total.
            crane.AddBlockHeight(1, ground);
            crane.AddBlockHeight(1, ground);                        // Batched into one move
            Play.Seconds(1.5f);
            Assert.Equal(-2, ground.position.y, 3);

            // A negative height scrolls the ground back up by one unit, to -1.
            crane.AddBlockHeight(-1, ground);
            Play.Seconds(1);
            Assert.Equal(-1, ground.position.y, 3);
        }

        [Fact]
        public void SkyboxIndexStepsOneTransitionAtATimeUpAndDown()
        {
            Play.Load();
            Play.Frames(1);
            GameManager.SkyboxTransition[] sky = Play.Game.SkyboxTrasition;
            Color SkyColor() => RenderSettings.skybox.GetColor("_SkyColor");

            Play.Crane.totalHeight = 20;
            Play.Game.SetSkyboxIndex(20);
            Play.Seconds(6);
            Assert.Equal(sky[1].SkyColor, SkyColor());              // One step, blended to its end

            // A second call with the same height moves only one step further, toward sky[2], and
            // after 6 s that blend is a third done.
            Play.Game.SetSkyboxIndex(20);
            Play.Seconds(6);
            Assert.Equal(Color.Lerp(sky[1].SkyColor, sky[2].SkyColor, 1 / 3f), SkyColor());

            Play.Crane.totalHeight = 3;
            Play.Game.SetSkyboxIndex(3);
            Play.Seconds(6);
            Assert.Equal(sky[0].SkyColor, SkyColor());              // One step down, blended back
        }

        [Fact]
        public void ResultShowsScoreAndBestOrANewHighscore()
        {
            // The prefs are set before Load with keepPrefs, so the stored best of 10 survives.
            PlayerPrefs.DeleteAll();
            PlayerPrefs.SetFloat("Score", 10);
            Play.Load(keepPrefs: true);
            Play.Frames(1);

            // A score of 4 is below the best, so both lines show and the stored best stays 10.
            Play.Game.currentScore = 4;
            Play.Game.MisplacedBlock();
            Play.Seconds(1.5f);
            Assert.Equal("\n\nScore:  4\nBest: 10", UIManager.instance.ResultText.text);
            Assert.Equal(10, PlayerPrefs.GetFloat("Score"));

            Play.Game.currentCash = Play.Game.RetryCashRequired;
            // A score of 12 beats 10, so the text turns into the highscore line and the pref is
            // overwritten.
            Play.Game.currentScore = 12;
            Play.Game.MisplacedBlock();
            Play.Seconds(1.5f);
            Assert.Equal("New Highscore:  12", UIManager.instance.ResultText.text);
            Assert.Equal(12, PlayerPrefs.GetFloat("Score"));
        }
    }
}
