/*
 * Build sets up the whole scene for one crane mode: a camera with shake, an event system, a ground
 * collider under an Environment parent, a crane with a child slot, a canvas with labels, and one
 * Managers object. That object carries the game, pool, UI, audio and spline scripts, each wired by
 * assigning its public fields. The private helpers create the block, prop and particle templates
 * through PlayerLoop.Prefab and fill in their settings before Build hands them to the managers.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace VALRINIA.BlockTower
{
    /// <summary>
    /// Builds the game's scene in code, as the scene file would: every object and setting that the
    /// scripts look up. Art is a blank placeholder.
    /// </summary>
    public static class TowerScene
    {
        public const string Name = "BlockTower";
        /// <summary>
        /// These are layer indices, not masks; the GameManager gets them shifted into masks below.
        /// </summary>
        public const int BlockLayer = 8;
        public const int GroundLayer = 9;

        public static void Build(CraneMode mode)
        {
            GameObject camera = new GameObject("Main Camera");
            camera.transform.position = new Vector3(0, 5, -20);
            camera.AddComponent<Camera>();
            camera.AddComponent<CameraShake>();

            new GameObject("EventSystem").AddComponent<EventSystem>();

            Transform environment = new GameObject("Environment").transform;
            GameObject ground = new GameObject("Ground") { layer = GroundLayer };
            ground.transform.SetParent(environment);
            BoxCollider groundBox = ground.AddComponent<BoxCollider>();
            // With height 1 the box spans y from -1 to 0, and its size of 30 reaches 15 on either
            // side of the origin in x and z.
            groundBox.center = new Vector3(0, -0.5f, 0);               // Top at y = 0
            groundBox.size = new Vector3(30, 1, 30);
            Transform background = new GameObject("Background").transform;

            GameObject crane = new GameObject("Crane");
            crane.transform.position = new Vector3(0, 10, 0);
            Transform slot = new GameObject("BlockSlot").transform;
            slot.SetParent(crane.transform);
            // The slot is parented first, keeping its world origin, and only then given its local
            // offset. It ends up 3 below the crane, at world (0, 7, 0).
            slot.localPosition = new Vector3(0, -3, 0);
            BlockCrane blockCrane = crane.AddComponent<BlockCrane>();
            blockCrane.BlockList = new List<Transform>
            {
                BlockPrefab("Gold Block", 5, 2, 5, new Color(1, 0.8f, 0.2f)),
                BlockPrefab("Block", 0, 1, 2, new Color(0.6f, 0.6f, 0.6f)),
            };
            blockCrane.BlockSlot = slot;
            blockCrane.DropConstraintZ = true;
            blockCrane.SwayStartAngleZ = 5;
            blockCrane.SwayMinAngleZ = 8;
            blockCrane.SwayMaxAngleZ = 14;
            blockCrane.SwayAngleXOffset = 2;
            blockCrane.SwayAngleYOffset = 5;
            blockCrane.DropMomentumX = 0.3f;
            blockCrane.EdgeBorder = 4;
            blockCrane.ExitSpeed = 6;
            blockCrane.HeightStart = 3;

            Transform canvas = new GameObject("Canvas").transform;
            GameObject resultScreen = new GameObject("Result Screen");
            resultScreen.transform.SetParent(canvas);

            GameObject managers = new GameObject("Managers");
            GameManager game = managers.AddComponent<GameManager>();
            // The mode from the command line reaches the game only through this field.
            game.CraneMode = mode;
            game.Ground = ground.transform;
            game.Environment = environment;
            game.Background = background;
            game.RemoveHorizon = -10;
            // Shifting turns layer 8 into mask 256 and layer 9 into mask 512, each selecting a
            // single layer.
            game.BlockLayer = 1 << BlockLayer;
            game.ObstacleMask = 1 << GroundLayer;
            game.Skybox = new Material("Skybox");
            // Three ranges laid end to end, 0 to 5, 5 to 15 and 15 to 30, each with its own sky
            // and ground colour.
            game.SkyboxTrasition = new[]
            {
                Sky(0, 5, new Color(0.5f, 0.8f, 1), new Color(0.3f, 0.6f, 0.3f)),
                Sky(5, 15, new Color(1, 0.6f, 0.3f), new Color(0.5f, 0.3f, 0.2f)),
                Sky(15, 30, new Color(0.1f, 0.1f, 0.3f), Color.black),
            };
            game.Props = new[]
            {
                PropPrefab("Bird", 6, 100, PropSpawnSide.Right, 1),
                PropPrefab("Cloud", 0, 8, PropSpawnSide.Both, 0),
            };
            game.BlockSpawned = Particle("Spawned");
            game.BlockGroundPlaced = Particle("Ground Placed");
            game.BlockPerfectPlaced = Particle("Perfect Placed");
            game.BlockGoodPlaced = Particle("Good Placed");
            game.BlockPlaced = Particle("Placed");
            game.BlockMisplaced = Particle("Misplaced");

            PoolManager pool = managers.AddComponent<PoolManager>();
            pool.PreSpawnAmount = 3;
            // ToArray copies the list but not the blocks, so the pool and the crane refer to the
            // same two templates.
            pool.PrespawnObject = blockCrane.BlockList.ToArray();

            UIManager ui = managers.AddComponent<UIManager>();
            ui.CashText = Label("Cash", canvas);
            ui.ScoreText = Label("Score", canvas);
            ui.ResultText = Label("Result", resultScreen.transform);
            ui.ResultScreen = resultScreen;

            AudioManager audio = managers.AddComponent<AudioManager>();
            // A clip carries only a name, which is what this program's AudioSource prints when it
            // plays.
            audio.GroundBlockPlacement = new AudioClip { name = "Ground" };
            audio.NormalBlockPlacement = new AudioClip { name = "Normal" };
            audio.GoodBlockPlacement = new AudioClip { name = "Good" };
            audio.PerfectBlockPlacement = new AudioClip { name = "Perfect" };
            audio.BadBlockPlacement = new AudioClip { name = "Bad" };

            managers.AddComponent<SplineAnimator>();
        }

        /// <summary>
        /// Builds a block template. The MeshFilter and its mesh are added before the BoxCollider
        /// because AddComponent sizes a new BoxCollider from an existing mesh's bounds, here a 2 by
        /// 1 by 2 box centred on the object. The layer is set on creation, and Instantiate copies
        /// it to every clone.
        /// </summary>
        private static Transform BlockPrefab(string name, float fromHeight, float points, float cash, Color color)
        {
            GameObject prefab = PlayerLoop.Prefab(new GameObject(name) { layer = BlockLayer });
            prefab.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = name, bounds = new Bounds(Vector3.zero, new Vector3(2, 1, 2)) };
            prefab.AddComponent<BoxCollider>();
            prefab.AddComponent<Rigidbody>();
            prefab.AddComponent<Renderer>().sharedMaterial = new Material(name) { color = color };

            Block block = prefab.AddComponent<Block>();
            block.FromHeight = fromHeight;
            block.Points = points;
            block.CashReward = cash;
            return prefab.transform;
        }

        private static Prop PropPrefab(string name, float fromHeight, float toHeight, PropSpawnSide side, float forwardSpeed)
        {
            Prop prop = PlayerLoop.Prefab(new GameObject(name)).AddComponent<Prop>();
            prop.FromHeight = fromHeight;
            prop.ToHeight = toHeight;
            prop.propSpawnSide = side;
            // Both props share these distance, offset and occurrence limits; only heights, side
            // and speed differ.
            prop.PropMinDistance = 2;
            prop.PropMaxDistance = 4;
            prop.MinOffsetRange = 4;
            prop.MaxOffsetRange = 8;
            prop.MaxOccurrence = 5;
            // Only props that move get a random direction: the bird with speed 1 does, the cloud
            // with speed 0 does not.
            prop.RandomDirection = forwardSpeed > 0;
            prop.FowardMoveSpeed = forwardSpeed;
            return prop;
        }

        private static ParticleSystem Particle(string name)
        {
            ParticleSystem particle = PlayerLoop.Prefab(new GameObject(name)).AddComponent<ParticleSystem>();
            particle.duration = 0.5f;
            return particle;
        }

        /// <summary>
        /// The start of the range goes through the constructor as an int; the end and both colours
        /// go through the initializer.
        /// </summary>
        private static GameManager.SkyboxTransition Sky(int fromRange, float toRange, Color sky, Color ground)
        {
            return new GameManager.SkyboxTransition(fromRange) { ToRange = toRange, SkyColor = sky, GroundColor = ground };
        }

        /// <summary>
        /// The label is parented under the given transform. The result label therefore sits under
        /// the result screen, and since activeInHierarchy walks up the parents, it counts as
        /// inactive whenever that screen is.
        /// </summary>
        private static Text Label(string name, Transform parent)
        {
            GameObject label = new GameObject(name);
            label.transform.SetParent(parent);
            return label.AddComponent<Text>();
        }
    }
}
