using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using VALRINIA.BlockTower;
using Xunit;

namespace Tests
{
    /// <summary>
    /// One test a job, through the scene that example/ builds.
    /// </summary>
    public class JobTests
    {
        private static Block Top => Play.Crane.highestBlock.GetComponent<Block>();

        private static void Stack(int blocks)
        {
            for (int i = 0; i < blocks; i++)
                Play.Drop();
        }

        [Fact]
        public void SwingRoundDropsBlocksOntoTheGroundAndTheTower()
        {
            Play.Load();
            Play.Frames(1);
            Quaternion startRotation = Play.Crane.transform.rotation;
            float startHeight = Play.Crane.transform.position.y;
            Play.Frames(30);
            Assert.NotEqual(startRotation, Play.Crane.transform.rotation);
            Assert.NotEqual(startHeight, Play.Crane.transform.position.y);

            Play.Drop();
            Block first = Top;
            Assert.Equal(Play.Crane.lowestBlock, first.transform);
            Assert.Equal(Play.Game.Ground, first.previousBlock);

            Transform second = Play.WaitForBlock().transform;
            PlayerLoop.RunFrame(Play.FrameTime, true);
            float releaseX = second.position.x;
            while (Play.Crane.blockFalling)
                Play.Frames(1);
            Assert.True(Mathf.Abs(second.position.x - releaseX) > 0.01f);     // Carried by the crane's momentum
            Play.Seconds(1);
            Assert.Equal(first.transform, Top.previousBlock);
            Assert.Equal(second, Top.transform);
            Assert.Equal(2, Play.Crane.totalHeight);
            Assert.Equal(2, Play.Game.currentScore);
        }

        [Fact]
        public void SlideTurnsAtTheBordersSpeedsUpAndSpawnsAtABorder()
        {
            Play.Load(CraneMode.Slide);
            Transform crane = Play.Crane.transform;
            Play.Drop();

            float x = crane.position.x;
            Play.Frames(1);
            Assert.Equal(-6f / 60, crane.position.x - x, 3);       // Leaves at ExitSpeed

            while (crane.position.x > -Play.Crane.EdgeBorder)
            {
                Assert.False(Play.BlockHangs());                    // No block until a border
                Play.Frames(1);
            }
            x = crane.position.x;
            Play.Frames(1);
            Assert.Equal(2.2f / 60, crane.position.x - x, 3);       // Turned: start speed, one block, one border
            Play.Seconds(1.5f);
            Assert.True(Play.BlockHangs());

            while (crane.position.x < Play.Crane.EdgeBorder)
                Play.Frames(1);
            x = crane.position.x;
            Play.Frames(1);
            Assert.Equal(-2.3f / 60, crane.position.x - x, 3);      // One more border

            Assert.Equal(10, crane.position.y);
            Stack(3);
            Play.Seconds(6);
            Assert.NotEqual(10, crane.position.y);                  // Drifts once the tower reaches HeightStart
        }

        [Fact]
        public void LandingsAreGradedPerfectGoodOrPlain()
        {
            Play.Load();
            Play.Straight();
            Play.Drop();

            Play.Drop(0.04f);
            Assert.Equal(Top.previousBlock.position.x, Top.transform.position.x);    // Aligned on top
            Play.Frames(10);
            Assert.NotEqual(Play.Crane.defaultMaterial[0].color, Play.Crane.instanceMaterial[0].color);
            Play.Seconds(1);

            Play.Drop(0.15f);
            Play.Drop(0.4f);

            string[] sounds = Play.Output.ToString().Split('\n').Where(line => line.StartsWith("[sound]")).Select(line => line.Split(' ')[1]).ToArray();
            Assert.Equal(new[] { "Ground", "Perfect", "Normal", "Good", "Normal", "Normal" }, sounds);
        }

        [Fact]
        public void PlacingAddsPointsAndCashToTheSavedCash()
        {
            PlayerPrefs.DeleteAll();
            PlayerPrefs.SetFloat("Cash", 10);
            Play.Load(keepPrefs: true);
            Play.Straight();
            Stack(2);

            Assert.Equal("14", UIManager.instance.CashText.text);
            Assert.Equal("2", UIManager.instance.ScoreText.text);
        }

        [Fact]
        public void ALeaningTowerShedsItsTopBlocksAndEndsTheRound()
        {
            Play.Load();
            Play.Straight();
            Stack(4);
            Play.Drop(0.7f);
            Play.Drop(-0.2f);                                       // The first gold block
            List<Block> lost = new List<Block> { Top, Top.previousBlock.GetComponent<Block>() };
            Play.Seconds(1);
            float groundY = Play.Game.Ground.position.y;

            Play.Drop(1.2f);
            Play.Frames(5);
            Assert.Equal(4, Play.Crane.totalHeight);
            Assert.Equal(4, Play.Game.currentScore);
            Assert.False(Play.Game.gameActive);
            Play.Seconds(Play.Crane.BlockLifetime + 0.5f);
            Assert.All(lost, block => Assert.False(block.gameObject.activeSelf));
            Assert.Equal(groundY + 2, Play.Game.Ground.position.y, 3);      // The world moved back up

            Play.Game.gameActive = true;                            // As a continue would
            Play.Seconds(2);
            Assert.Equal(0, Play.HangingBlock.indexID);  // The last dropped kind, not gold
        }

        [Fact]
        public void AMissEndsTheRoundWithTheResult()
        {
            Play.Load();
            Play.Straight();
            Stack(2);
            Vector3 cameraRest = CameraShake.instance.transform.position;

            Play.Frames(60);
            Play.Crane.BlockSlot.position += Vector3.right * 3;
            PlayerLoop.RunFrame(Play.FrameTime, true);
            int frames = 0;
            for (; Play.Game.gameActive; frames++)
                Play.Frames(1);
            Assert.True(frames < Play.Crane.BlockLifetime * 30);    // On reaching the ground, not at the end of its lifetime
            Assert.Contains("[sound] Bad", Play.Output.ToString());
            Assert.False(Play.Game.gameActive);
            Assert.NotEqual(cameraRest, CameraShake.instance.transform.position);
            Play.Seconds(1.5f);

            Assert.Equal(cameraRest, CameraShake.instance.transform.position);
            Assert.Equal(2, PlayerPrefs.GetFloat("Score"));
            Assert.True(UIManager.instance.ResultScreen.activeSelf);
            Assert.Equal("\n\nNew Highscore:  2", UIManager.instance.ResultText.text);
        }

        [Fact]
        public void RestartKeepsTheCash()
        {
            Play.Load();
            Play.Straight();
            Stack(2);
            GameManager before = Play.Game;

            before.ResetGame();
            Play.Frames(2);
            Assert.NotSame(before, Play.Game);
            Assert.Equal(4, Play.Game.currentCash);
            Assert.Equal(0, Play.Crane.totalHeight);
            Assert.Equal("4", UIManager.instance.CashText.text);
        }

        [Fact]
        public void TheWorldScrollsDownAndDropsWhatFallsBelowTheHorizon()
        {
            Play.Load();
            Play.Straight();
            Stack(3);
            Play.Seconds(1);
            Assert.Equal(-2, Play.Game.Ground.position.y, 3);
            Transform prop = Play.Game.Background.GetChild(0);
            float propY = prop.position.y;
            Transform firstBlock = Play.Crane.lowestBlock;

            Stack(10);
            Assert.True(prop.position.y < propY);
            Assert.False(Play.Game.Ground.gameObject.activeSelf);
            Assert.False(firstBlock.gameObject.activeSelf);
            Assert.NotEqual(firstBlock, Play.Crane.lowestBlock);
            Assert.Equal(PoolManager.instance.transform, firstBlock.parent);
        }

        [Fact]
        public void TheSkyChangesColourWithHeight()
        {
            Play.Load();
            Play.Straight();
            Color start = RenderSettings.skybox.GetColor("_SkyColor");
            Stack(7);
            Play.Seconds(2);

            Color sky = RenderSettings.skybox.GetColor("_SkyColor");
            Assert.NotEqual(start, sky);
            Assert.Equal(sky, Color.Lerp(Play.Game.SkyboxTrasition[0].SkyColor, Play.Game.SkyboxTrasition[1].SkyColor, 0.2f));
        }
    
        [Fact]
        public void PropsSpawnInTheirHeightWindowOnTheirSide()
        {
            Play.Load();
            Play.Straight();
            var cloudsAtExpiry = new List<Transform>();
            var birdsFirstX = new Dictionary<Transform, float>();

            for (int height = 1; height <= 18; height++)
            {
                Play.Drop();
                for (int i = 0; i < Play.Game.Background.childCount; i++)
                {
                    Transform prop = Play.Game.Background.GetChild(i);
                    if (prop.name.StartsWith("Cloud") && height == 8)
                        cloudsAtExpiry.Add(prop);
                    else if (prop.name.StartsWith("Cloud") && height > 8)
                        Assert.Contains(prop, cloudsAtExpiry);      // No cloud spawns past its ToHeight
                    else if (prop.name.StartsWith("Bird") && !birdsFirstX.ContainsKey(prop))
                    {
                        Assert.True(height >= 6);
                        Assert.InRange(prop.position.x, 4, 8);      // On the right
                        Assert.Contains(System.MathF.Round(prop.eulerAngles.y), new[] { 90f, 270f });
                        birdsFirstX[prop] = prop.position.x;
                    }
                }
            }

            Assert.NotEmpty(cloudsAtExpiry);
            Assert.Contains(birdsFirstX, bird => bird.Key.position.y < Play.Game.PropSpawnYOffset && bird.Key.position.x != bird.Value);

            Play.Load();
            Play.Straight();
            Play.Frames(1);
            Play.Game.Props[0].ToHeight = 100;                      // The cloud, unlocked first, now expires last
            Play.Game.Props[1].ToHeight = 8;
            var birdsAtExpiry = new List<Transform>();

            for (int height = 1; height <= 18; height++)
            {
                Play.Drop();
                Transform[] birds = Enumerable.Range(0, Play.Game.Background.childCount).Select(Play.Game.Background.GetChild)
                    .Where(prop => prop.name.StartsWith("Bird")).ToArray();
                if (height == 8)
                    birdsAtExpiry.AddRange(birds);
                else if (height > 8)
                    Assert.All(birds, bird => Assert.Contains(bird, birdsAtExpiry));     // No bird past its ToHeight
            }
        }

        [Fact]
        public void BlockKindsComeInOrderOfHeight()
        {
            Play.Load();
            Play.Straight();
            Play.Frames(1);
            Assert.Equal(new[] { "Block", "Gold Block" }, Play.Crane.BlockList.Select(block => block.name));

            Stack(5);
            Assert.Equal(0, Top.indexID);
            Assert.Equal(1, Play.WaitForBlock().indexID);
        }

        [Fact]
        public void PoolReusesInstancesAndTakesParticlesBackAfterTheirLifetime()
        {
            Play.Load();
            Play.Straight();
            Transform pool = PoolManager.instance.transform;
            var prespawned = Enumerable.Range(0, pool.childCount).Select(pool.GetChild).ToList();
            Assert.Equal(6, prespawned.Count);
            Assert.All(prespawned, block => Assert.False(block.gameObject.activeSelf));

            Play.Seconds(0.1f);
            Transform particle = Enumerable.Range(0, Play.Crane.BlockSlot.childCount).Select(Play.Crane.BlockSlot.GetChild)
                .Single(child => child.GetComponent<ParticleSystem>() != null);
            Assert.Contains(Play.HangingBlock.transform, prespawned);

            Play.Seconds(0.5f);
            Assert.Equal(pool, particle.parent);
            Assert.False(particle.gameObject.activeSelf);

            Play.Drop();
            Play.WaitForBlock();
            Assert.Equal(Play.Crane.BlockSlot, particle.parent);    // Reused
            Assert.True(particle.gameObject.activeSelf);
        }

        [Fact]
        public void AMisalignedTowerLeans()
        {
            Play.Load();
            Play.Straight();
            Stack(1);
            for (int i = 0; i < 3; i++)
                Play.Drop(0.3f);
            Play.Seconds(3);

            Block top = Top, middle = top.previousBlock.GetComponent<Block>();
            Block bottom = Play.Crane.lowestBlock.GetComponent<Block>();
            Assert.Equal(Quaternion.identity, bottom.mainPivot.rotation);
            Assert.True(middle.mainPivot.up.x > 0);
            Assert.True(top.mainPivot.up.x > middle.mainPivot.up.x);
        }
    }
}
