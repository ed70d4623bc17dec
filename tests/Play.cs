using System;

using UnityEngine;
using VALRINIA.BlockTower;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Loads the scene that example/ builds and runs its frames, with taps at chosen frames.
    /// </summary>
    public static class Play
    {
        public const float FrameTime = 1f / 60;

        /// <summary>What the round printed: texts and sounds.</summary>
        public static System.IO.StringWriter Output = new System.IO.StringWriter();

        public static BlockCrane Crane => BlockCrane.instance;
        public static GameManager Game => GameManager.instance;

        /// <summary>A new round with no saved cash or score; tweak changes the built scene before it wakes.</summary>
        public static void Load(CraneMode mode = CraneMode.Swing, Action tweak = null, bool keepPrefs = false)
        {
            Output = new System.IO.StringWriter();
            Console.SetOut(Output);
            if (!keepPrefs)
                PlayerPrefs.DeleteAll();
            UnityEngine.Random.InitState(7);
            PlayerLoop.RegisterScene(TowerScene.Name, () => { TowerScene.Build(mode); tweak?.Invoke(); });
            PlayerLoop.LoadScene(TowerScene.Name);
        }

        /// <summary>Hangs the block straight under the crane, with no drift, so that each drop lands on the last.</summary>
        public static void Straight()
        {
            Crane.SwayStartAngleZ = Crane.SwayMinAngleZ = Crane.SwayMaxAngleZ = 0;
            Crane.SwayAngleXOffset = Crane.SwayAngleYOffset = 0;
            Crane.DropMomentumX = 0;
        }

        public static void Frames(int count)
        {
            for (int i = 0; i < count; i++)
                PlayerLoop.RunFrame(FrameTime);
        }

        public static void Seconds(float seconds) => Frames((int)(seconds * 60));

        /// <summary>Waits until a block hangs under the crane, puts it offsetX beside the top block, taps, and waits for the drop to end.</summary>
        public static void Drop(float offsetX = 0)
        {
            WaitForBlock();
            Vector3 slot = Crane.BlockSlot.position;
            Crane.BlockSlot.position = new Vector3(Crane.highestBlock.position.x + offsetX, slot.y, slot.z);
            PlayerLoop.RunFrame(FrameTime, true);
            for (int i = 0; i < 600 && (Crane.blockFalling || Crane.addingHeight); i++)
                PlayerLoop.RunFrame(FrameTime);
            Frames(2);
        }

        public static Block HangingBlock => Crane.blockFalling ? null : Crane.BlockSlot.GetComponentInChildren<Block>();

        public static bool BlockHangs() => HangingBlock != null;

        /// <summary>Runs frames until a block hangs under the crane, and returns it.</summary>
        public static Block WaitForBlock()
        {
            for (int i = 0; i < 600 && !BlockHangs(); i++)
                PlayerLoop.RunFrame(FrameTime);
            return HangingBlock;
        }
    }
}
