/*
 * Runs the session: it caches the other managers' singletons, loads saved cash, and initialises
 * the crane, spline animator and audio. Block calls PlaceBlock after a graded landing, which
 * updates the spline tilt, unlocks and spawns background props by tower height, and adds cash and
 * score. MisplacedBlock ends the run, saves best score and cash to PlayerPrefs and shows the
 * result screen. Update blends the sky colour toward a target set by SetSkyboxIndex. Props are
 * sorted by FromHeight once, and propIndex then marks how far into that order they have been
 * unlocked.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;

namespace VALRINIA.BlockTower
{
    public class GameManager : MonoBehaviour
    {
        [Header("Game Mode")]
        public CraneMode CraneMode;

        [Header("Transform Objects")]
        public Transform Ground;
        public Transform Environment;
        public Transform Background;

        [Header("Settings")]
        public int VisibleBlocksOnScreen = 8;

        public float StartingCash = 0;
        public float AdCashRreward = 100;
        public float RetryCashRequired = 500;

        [Range(-10f, -50f)] public float RemoveHorizon = -30f;

        [Header("Layer Mask")]
        public LayerMask BlockLayer;
        public LayerMask ObstacleMask;

        [Header("Skybox")]
        public Material Skybox;
        public SkyboxTransition[] SkyboxTrasition;

        public Prop[] Props;
        [Header("Prop")]
        public float PropSpawnYOffset = 15;

        [Header("Particle FX")]
        public ParticleSystem BlockSpawned;
        public ParticleSystem BlockGroundPlaced;
        public ParticleSystem BlockPerfectPlaced;
        public ParticleSystem BlockGoodPlaced;
        public ParticleSystem BlockPlaced;
        public ParticleSystem BlockMisplaced;

        private List<Prop> availableProps = new List<Prop>();
        /// <summary>
        /// Remaining spawns per unlocked prop, keyed by prop name, so names must be unique:
        /// Dictionary.Add throws on a repeated key.
        /// </summary>
        private Dictionary<string, int> propOccurences = new Dictionary<string, int>();

        /// <summary>
        /// Index into SkyboxTrasition of the band being shown; the two sky times are blend
        /// positions from 0 to 1 between the previous band's colours and this band's.
        /// </summary>
        private int skyColorIndex = 0;
        private float currentSkyTime = 0;
        private float targetSkyTime = 0;

        private Color currentSkyColor;
        private Color targetSkyColor;

        /// <summary>
        /// Count of entries in the sorted Props array already unlocked.
        /// </summary>
        private int propIndex = 0;

        /// <summary>
        /// Tower height at which the next prop spawns, and the gap used to place it above the last
        /// one.
        /// </summary>
        private float nextPropHeight;
        private float nextPropDistance;

        private Vector3 propSpawnPosition;
        private Transform latestProp;

        private static CameraShake cameraShake;
        private static UIManager uiManager;
        private static AudioManager audioManager;
        private static PoolManager poolManager;
        private static BlockCrane blockCrane;
        private static SplineAnimator splineAnimator;

        internal int blockIntLayer;

        internal bool gameActive = true;

        internal float currentCash = 0;
        internal float currentScore = 0;

        internal bool pointerOnUI = false;

        public static GameManager instance;

        void Awake()
        {
            instance = this;

            // Without transitions there is nothing to blend, so the skybox is dropped and all sky
            // code is skipped.
            if (SkyboxTrasition.Length == 0)
            {
                Skybox = null;
            }

            if (Skybox != null)
            {
                // Works on a copy so colour changes apply to this instance rather than to the
                // original material asset.
                Skybox = new Material(Skybox);
                RenderSettings.skybox = Skybox;

                Skybox.SetColor("_SkyColor", SkyboxTrasition[0].SkyColor);
                Skybox.SetColor("_GroundColor", SkyboxTrasition[0].GroundColor);
            }

            // Turns the mask into a layer number by matching a single set bit: a mask of 256 gives
            // 8. A mask with several bits or none matches nothing and leaves 0.
            for (int i = 0; i < 32; ++i)
            {
                if ((1 << i) == BlockLayer)
                {
                    blockIntLayer = i;
                    break;
                }
            }
        }

        void Start()
        {
            cameraShake = CameraShake.instance;
            uiManager = UIManager.instance;
            audioManager = AudioManager.instance;
            poolManager = PoolManager.instance;
            blockCrane = BlockCrane.instance;
            splineAnimator = SplineAnimator.instance;

            // A missing scene object stops Start before any initialisation.
            if (Environment == null)
            {
                Debug.LogWarning("Environment object required");
                return;
            }

            if (Background == null)
            {
                Debug.LogWarning("Background object required");
                return;
            }

            if (blockCrane.BlockList.Count == 0)
            {
                Debug.LogWarning("At least 1 block needed");
                return;
            }

            // Set cash
            currentCash = PlayerPrefs.GetFloat("Cash", StartingCash);
            // {0:0} rounds to a whole number, e.g. 12.6 shows as 13.
            uiManager.SetCash(string.Format("{0:0}", currentCash));

            gameActive = true;

            // Initialize block crane and spline path
            float startingHeight = blockCrane.Initialize();
            // The crane's starting height is handed to the spline animator.
            splineAnimator.Initialize(startingHeight);

            audioManager.Initialize();

            // Keeps the horizon negative whatever sign was entered.
            if (RemoveHorizon > 0)
            {
                RemoveHorizon = -RemoveHorizon;
            }

            if (Skybox != null)
            {
                SetSkyboxIndex(0);
            }

            InitializeProps();
        }

        void Update()
        {
            if (Skybox != null)
            {
                // The blend moves a fifth per second, so a full change from 0 to 1 takes five
                // seconds, and the clamp stops it at the target.
                if (currentSkyTime < targetSkyTime)
                {
                    currentSkyTime = Mathf.Clamp(currentSkyTime + (Time.deltaTime / 5), 0f, targetSkyTime);
                    SetSkyboxColor(currentSkyTime);
                }
                else if (currentSkyTime > targetSkyTime)
                {
                    currentSkyTime = Mathf.Clamp(currentSkyTime - (Time.deltaTime / 5), targetSkyTime, 1);
                    SetSkyboxColor(currentSkyTime);
                }
            }
        }

        /// <summary>
        /// Returns true if mouse pointer is over UI
        /// </summary>
        /// <returns></returns>
        public bool GetPointerOnUI()
        {
            // Queries pointer id 0 and also keeps the result in pointerOnUI.
            pointerOnUI = EventSystem.current.IsPointerOverGameObject(0);

            return pointerOnUI;
        }

        private void InitializeProps()
        {
            // The first prop spawns once the tower reaches WorldMoveOffset in height, placed at
            // least PropSpawnYOffset up.
            nextPropHeight = blockCrane.WorldMoveOffset;
            nextPropDistance = PropSpawnYOffset;
            propSpawnPosition = new Vector3(0, PropSpawnYOffset, 0);

            // Ascending FromHeight order lets this loop and SetPropsAvailable stop at the first
            // prop still out of reach.
            System.Array.Sort(Props, (Prop prop1, Prop prop2) => prop1.FromHeight.CompareTo(prop2.FromHeight));

            for (int i = 0; i < Props.Length; ++i)
            {
                // Only props available from height 0 are unlocked here; propIndex ends at their
                // count.
                if (Props[i].FromHeight == 0)
                {
                    availableProps.Add(Props[i]);
                    propOccurences.Add(Props[i].name, Props[i].MaxOccurrence);

                    ++propIndex;
                }
                else
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Callback from block reaching ground or previous block
        /// </summary>
        /// <param name="block">Block</param>
        public void PlaceBlock(Block block)
        {
            splineAnimator.SetBlock(block);
            splineAnimator.RecalculateTiltAmount(blockCrane.currentBlockOffset, blockCrane.currentBlockOffsetDirection);

            // Props are checked against the crane's total height, which Block raises through
            // AddBlockHeight before calling here.
            SetPropsAvailable(blockCrane.totalHeight);

            currentCash += block.CashReward;
            uiManager.SetCash(string.Format("{0:0}", currentCash));

            currentScore += block.Points;
            uiManager.SetScore(string.Format("{0:0}", currentScore));
        }

        /// <summary>
        /// Calls when block is removed/destroyed
        /// </summary>
        public void RemoveBlock()
        {
            splineAnimator.SetBlock(null);
            splineAnimator.RecalculateTiltAmount(blockCrane.currentBlockOffset, blockCrane.currentBlockOffsetDirection);
        }

        /// <summary>
        /// Propt when block misallignment reach max tolerance
        /// </summary>
        public void MisplacedBlock(Transform collidedBlock = null)
        {
            bool newHighScore = false;
            // Best score and cash persist under the PlayerPrefs keys Score and Cash.
            float bestScore = PlayerPrefs.GetFloat("Score", 0);

            // With no block given, the sound plays at the highest block and no particle effect is
            // spawned.
            if (collidedBlock != null)
            {
                audioManager.Play3DSoundFX(audioManager.BadBlockPlacement, collidedBlock.position);
                PlayParticleFX(BlockMisplaced, null, collidedBlock.position, collidedBlock.rotation);
            }
            else
            {
                audioManager.Play3DSoundFX(audioManager.BadBlockPlacement, blockCrane.highestBlock.position);
            }

            StartCoroutine(cameraShake.ShakeCamera());

            if (currentScore > bestScore)
            {
                newHighScore = true;
                PlayerPrefs.SetFloat("Score", currentScore);
            }

            PlayerPrefs.SetFloat("Cash", currentCash);
            gameActive = false;

            // Both result texts hold the same score; the two leading newlines shift it down when
            // the player cannot afford a retry. Score 40 with best 55 reads "Score:  40" then
            // "Best: 55", and a new high score leaves out the Best line.
            if (currentCash >= RetryCashRequired)
            {
                StartCoroutine(uiManager.ShowResultScreen(string.Format("{0} {1}"
, newHighScore ? "New Highscore: " : "Score: "
  , currentScore + (!newHighScore ? "\nBest: " + bestScore : string.Empty))));
            }
            else
            {
                StartCoroutine(uiManager.ShowResultScreen(string.Format("\n\n{0} {1}"
, newHighScore ? "New Highscore: " : "Score: "
  , currentScore + (!newHighScore ? "\nBest: " + bestScore : string.Empty))));
            }
        }

        /// <summary>
        /// Set next available prop when current height is higher than prop's ToHight
        /// </summary>
        /// <param name="currentHeight"></param>
        private void SetPropsAvailable(float currentHeight)
        {
            for (int i = 0; i < availableProps.Count; ++i)
            {
                // Expired props can sit anywhere, as the list is in FromHeight order. i is stepped
                // back after a removal.
                if (availableProps[i].ToHeight < currentHeight)
                {
                    propOccurences.Remove(availableProps[i].name);
                    availableProps.RemoveAt(i);

                    --i;
                }
            }

            // Unlocks props in sorted order from propIndex, stopping at the first whose FromHeight
            // is above the current height.
            for (int i = propIndex; i < Props.Length; ++i)
            {
                if (Props[i].FromHeight <= currentHeight)
                {
                    propOccurences.Add(Props[i].name, Props[i].MaxOccurrence);
                    availableProps.Add(Props[i]);

                    ++propIndex;
                }
                else
                {
                    break;
                }
            }

            // At most one prop spawns per call. The next spawn height grows by the new gap plus
            // WorldMoveOffset and is raised to the current height if still below it: from 5, with
            // gap 3 and offset 5, it becomes 13, or 20 if the tower is already at 20.
            if (availableProps.Count > 0 && nextPropHeight <= currentHeight)
            {
                nextPropHeight += SpawnProp() + blockCrane.WorldMoveOffset;

                if (nextPropHeight < currentHeight)
                {
                    nextPropHeight = currentHeight;
                }
            }
        }

        /// <summary>
        /// Change background by transition index
        /// </summary>
        /// <param name="currentHeight"></param>
        public void SetSkyboxIndex(float currentHeight)
        {
            // The band moves at most one step per call: up when the crane's total height reaches
            // the next band's FromRange, restarting the blend at 0, or down when it drops below
            // the current band's FromRange, starting the blend at 1.
            if ((skyColorIndex + 1) <= SkyboxTrasition.Length - 1 && blockCrane.totalHeight >= SkyboxTrasition[skyColorIndex + 1].FromRange)
            {
                ++skyColorIndex;
                currentSkyTime = 0;
            }
            else if ((skyColorIndex - 1) >= 0 && blockCrane.totalHeight < SkyboxTrasition[skyColorIndex].FromRange)
            {
                --skyColorIndex;
                currentSkyTime = 1;
            }

            float from = SkyboxTrasition[skyColorIndex].FromRange;
            // The target blend is the height's place within the band, with ToRange held at least
            // 1: FromRange 10, ToRange 30 and height 20 give 0.5, clamped into 0 to 1.
            targetSkyTime = Mathf.Clamp01((currentHeight - from) / (Mathf.Max(1, SkyboxTrasition[skyColorIndex].ToRange) - from));
        }

        /// <summary>
        /// Change background transition color
        /// </summary>
        /// <param name="transitionTime"></param>
        private void SetSkyboxColor(float transitionTime)
        {
            // Blends from the previous band's colours to the current band's; in band 0 both ends
            // are the same entry, so the colour stays fixed.
            int prevColorIndex = Mathf.Clamp(skyColorIndex - 1, 0, SkyboxTrasition.Length - 1);

            currentSkyColor = SkyboxTrasition[prevColorIndex].SkyColor;
            targetSkyColor = SkyboxTrasition[skyColorIndex].SkyColor;

            Skybox.SetColor("_SkyColor", Color.Lerp(currentSkyColor, targetSkyColor, transitionTime));

            currentSkyColor = SkyboxTrasition[prevColorIndex].GroundColor;
            targetSkyColor = SkyboxTrasition[skyColorIndex].GroundColor;

            Skybox.SetColor("_GroundColor", Color.Lerp(currentSkyColor, targetSkyColor, transitionTime));
        }

        private float SpawnProp()
        {
            int rand = Random.Range(0, availableProps.Count);
            Prop prop = availableProps[rand];

            Transform propTransform = prop.transform;

            // The new prop goes above the last one by the gap chosen at the previous spawn, but
            // never lower than PropSpawnYOffset.
            propSpawnPosition.y = Mathf.Max(PropSpawnYOffset, (latestProp == null ? 0 : latestProp.position.y) + nextPropDistance);

            int dir = 1;

            // The side sets the sign of the horizontal offset; Both, or any other value, picks a
            // side at random.
            switch (prop.propSpawnSide)
            {
                case PropSpawnSide.Right:
                    dir = 1;
                    break;
                case PropSpawnSide.Left:
                    dir = -1;
                    break;
                case PropSpawnSide.Both:
                default:
                    dir = Random.Range(0, 2) == 0 ? -1 : 1;
                    break;
            }

            propSpawnPosition.x = Random.Range(prop.MinOffsetRange * dir, prop.MaxOffsetRange * dir);

            latestProp = poolManager.Spawn(propTransform, propSpawnPosition, propTransform.rotation, Background);

            // Each spawn uses up one occurrence; at zero the prop leaves both the counts and the
            // available list.
            --propOccurences[prop.name];

            if (propOccurences[prop.name] <= 0)
            {
                propOccurences.Remove(prop.name);
                availableProps.Remove(prop);
            }

            if (prop.RandomDirection)
            {
                // Random yaw of plus or minus 90 degrees.
                latestProp.eulerAngles = Random.Range(0, 2) == 0 ? new Vector3(0, -90, 0) : new Vector3(0, 90, 0);
            }

            if (prop.FowardMoveSpeed > 0)
            {
                // Movement runs on the spawned instance's Prop component, not on the prefab's.
                StartCoroutine(latestProp.GetComponent<Prop>().MoveProp(PropSpawnYOffset));
            }

            // The returned gap is kept for the next spawn's height and added by the caller to
            // nextPropHeight.
            return nextPropDistance = Random.Range(prop.PropMinDistance, prop.PropMaxDistance);
        }

        /// <summary>
        /// Play block particle fx
        /// </summary>
        /// <param name="particle">Particle fx prefab</param>
        /// <param name="parent">Parent of instantiated particle gameObject (optional)</param>
        /// <param name="position">World position</param>
        /// <param name="rotation">World rotation</param>
        public void PlayParticleFX(ParticleSystem particle, Transform parent, Vector3 position, Quaternion rotation = default(Quaternion))
        {
            if (particle != null)
            {
                // An omitted rotation equals default(Quaternion), and then the parent's rotation
                // is used, so a parent is needed in that case; a null particle plays nothing. The
                // system's duration is passed to the pool's Spawn.
                poolManager.Spawn(particle.transform, position, rotation.Equals(default(Quaternion)) ? parent.rotation : rotation, parent, particle.duration);
            }
        }

        /// <summary>
        /// Play SFX based on block placement level
        /// </summary>
        /// <param name="level">corresponding level</param>
        /// <param name="position">World position</param>
        public void PlayBlockPlacementSFX(int level, Vector3 position)
        {
            // Levels are 3 perfect, 2 good, 1 normal and 0 ground; any other value plays nothing.
            switch (level)
            {
                case 3:
                    audioManager.Play3DSoundFX(audioManager.PerfectBlockPlacement, position);
                    break;
                case 2:
                    audioManager.Play3DSoundFX(audioManager.GoodBlockPlacement, position);
                    break;
                case 1:
                    audioManager.Play3DSoundFX(audioManager.NormalBlockPlacement, position);
                    break;
                case 0:
                    audioManager.Play3DSoundFX(audioManager.GroundBlockPlacement, position);
                    break;
            }
        }

        /// <summary>
        /// Reset game
        /// </summary>
        public void ResetGame()
        {
            // Cash is saved before the active scene is reloaded by name.
            PlayerPrefs.SetFloat("Cash", currentCash);
            uiManager.SetCash(string.Format("{0:0}", currentCash));

            SceneManager.LoadScene(SceneManager.GetActiveScene().name);
        }

        [System.Serializable]
        public struct SkyboxTransition
        {
            /// <summary>
            /// Height band compared against the crane's total height in SetSkyboxIndex.
            /// </summary>
            public float FromRange;
            public float ToRange;

            public Color SkyColor;
            public Color GroundColor;

            /// <summary>
            /// Gives a band that starts and ends at the same height, with a white sky and black
            /// ground.
            /// </summary>
            public SkyboxTransition(int range)
            {
                FromRange = range;
                ToRange = range;

                SkyColor = Color.white;
                GroundColor = Color.black;
            }
        }
    }
}
