using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// Put this script on a Crane object
namespace VALRINIA.BlockTower
{
    /// <summary>
    /// Drives one crane in either swing or slide mode, chosen by GameManager.CraneMode. Only one
    /// block is held or falling at a time, and new blocks wait until falling, height updates and
    /// scrolling have finished.
    /// </summary>
    public class BlockCrane : MonoBehaviour
    {
        [Header("Blocks")]
        public List<Transform> BlockList;   // Blocks for this Crane
        public Transform BlockSlot;         // The spawning position
        public float ExitSpeed;
        [Header("(Slide Mode) Horizontal Randomness")]
        public bool CreateBlockAtBorder = true;         // Create block when arrive border, else create block when block deployed
        public float EdgeBorder = 8f;                   // Horizontal slide border
        public float StartSlideSpeed = 2f;              // First slide speed
        public float MaxSlideSpeed = 10f;               // Max slide speed
        public float SpeedIncrementPerBorder = 0.1f;    // Slide speed will increase per border reached
        public float SpeedIncrementPerBlock = 0.1f;     // Slide speed will increase per block dropped

        [Header("(Slide Mode) Vertical Randomness")]

        public float HeightStart;   // Crane will change hight value from this border, if value (Change to 0 to randomize)
        public float MinBottomBorder = 8f;              // Bottom border's minimum height value
        public float MaxTopBorder = 12f;                // Top border's maximum height value
        public bool DropConstraintZ;                  // Make crane move in straight path towards its open direction

        [Header("(Swing Mode) Horizontal Randomness")]
        public float SwaySpeed = 0.5f;                  // Moving speed
        public float SwayAvgAngle = 30f;   // Angle to rotate for each block
        public float SwayStartAngleZ = 10f;          // First block's angle
        public float SwayMinAngleZ = 20f;            // Minimum angle for next block
        public float SwayMaxAngleZ = 40f;           // Maximum angle fo next block
        public float SwayAngleXOffset = 5f;       // Angle to rotate for X axis
        public float SwayAngleYOffset = 10f;      // Angle to rotate for Y axis
        [Header("(Swing Mode) Vertical Randomness")]
        public float BobbleSpeed = 0.4f;                // Random height change speed
        public float BobbleSpeedOffset = 0.1f;          // Speed to change with some random value
        public float BobbleDistanceMin = 0.2f;  // Minimum height distance to move
        public float BobbleDistanceMax = 0.5f;      // Maximum height distance to move

        [Header("Time Sensitive")]
        public float BlockLifetime = 2f;                // Blocks lifetime
        public float BlockCreationDelay = 1f;           // Time to wait for next block
        public float DropSpeed = 10f;                   // Block falling speed
        public float DropAlignSpeed = 2.5f;             // Block aligning speed

        [Header("World Movement")]
        [Header("Settings")]
        public float WorldMoveOffset = 1f;              // Camera moves when block height is higher than this value
        public float WorldMoveSpeed = 2f;               // Camera moving speed

        [Header("Block Deploy")]
        public float DropMomentumX = 0.5f;              // Droppped block will rotate to this value when dropping
        public float DropMomentumSpeed = 4f;            // Droppped block will rotate to this speed

        [Header("Misallignment")]
        public float MaxMisallignmentPercent = 50f;         // Maximum area that still able to drop the block
        public float DropPerMisallignmentPercent = 20f;     // Amount of blocks to be drop
        public float DropMisallignmentAverage = 65f;        // Game is over when misallignment percentage is drop below this amount
        public int MisallignmentAverageBlocks = 4;          // Amount of misallign average in previous 4 blocks

        [Header("Perfect Deployment")]
        [Tooltip("Block will be perfectly alligned automatically if within perfect offset range")]
        public bool PerfectAutoAllign = true;                                               // Block will be perfectly alligned automatically if within perfect offset range
        public float PerfectOffsetTolerance = 5f;                                           // If block is within perfect offset range, then just allign
        public float GoodOffsetTolerance = 10f;                                             // Anything under this amount is considered as good
        public Color PerfectIndicatorColor = Color.yellow;                                  // Indicate the block will be perfectly alligned
        public Color GoodIndicatorColor = Color.green;                                      // Indicate the block that is within cut tolerance

        [Header("Drop Impact")]
        public float DropExplosionRadius = 10f;         // The radius effect when block is dropped
        public float DropExplosionImpact = 200f;        // Adds impact to other block so they can dropped
        public float DropRotationImpact = 100f;         // Adds rotation impact when block is dropped

        internal bool firstDeploy = true;                       // Flag to make sure crane rotate back to center when block is place for the first time
        internal Vector3 currentBlockOffsetDirection = Vector3.right;
        internal bool useGoodIndicatorColor = true;
        internal bool usePerfectIndicatorColor = true;

        private float currentTime;                              // Interpolation motion
        private float heightTime;                               // Coroutine keep tracking
        private float defaultCraneHeight;                       // Start height

        private int currentBlockIndex;                  // Current block number

        private int overrideBlockIndex = -1;
        private float currentMinSwayAngle;
        private float currentMaxSwayAngle;

        private float worldMoveDistance;                // Calculate world movement
        private float currentBlockCreationDelay;        // Time for counting down

        private List<Vector3> currentEnvironmentPosition = new List<Vector3>();     // Current environment position
        private List<Vector3> newEnvironmentPosition = new List<Vector3>();         // New environment position
        private Queue<float> environmentPositions = new Queue<float>();             // New poistions
        private Transform currentBlock;                 // Current block to spawn
        private bool environmentMoving;                 // If environment is moving or not
        private Vector3 startHeight;                    // Mode - Sway, bobble effect
        private Vector3 endHeight;                      // Mode - Sway, bobble effect
        private Vector3 topHeight;                      // Mode - Sway, bobble effect
        private Vector3 bottomHeight;                   // Mode - Sway, bobble effect
        private Quaternion currentSway;                 // Mode - Sway, rotatation effect
        private Quaternion startSway;                   // Mode - Sway, rotatation effect
        private Quaternion endSway;                     // Mode - Sway, rotatation effect
        private Quaternion leftSway;                    // Mode - Sway, rotatation effect
        private Quaternion rightSway;                   // Mode - Sway, rotatation effect
        private bool reachedBorder;                     // Slide from left to right and repeating until reach border
        private float currentSlideSpeed;                // Changing speed
        private float cacheSlideSpeed;                  // Cache speed
        private Vector3 ParticleFXOffset = new Vector3(0f, 0.5f, 0f);

        private float currentStartVerticalBorder;       // Start of the vertical border
        private float currentEndVerticalBorder;         // End of the vertical border
        private float verticalTime;                     // Tracking vertical time

        internal bool addingHeight;                     // First deploy will bug because it is not added to the height. This flag will make sure new block always added to the heigth to get correct height
        internal bool blockFalling;                     // Flag to make sure only one block is falling
        internal bool blockFallingMulti;                // Flag to make sure only one block is falling
        internal float totalHeight;                     // Track total height
        internal float currentBlockOffset;              // Track current block misallign
        internal Transform lowestBlock;                 // Lowest block 
        internal Transform highestBlock;                // Highest block
        internal List<Material> defaultMaterial;        // Default block material
        internal List<Material> instanceMaterial;       // Block material per instance

        private GameManager gameManager;
        private PoolManager poolManager;
        private UIManager uiManager;

        /// <summary>
        /// Set in Awake, so the most recently woken crane wins if there is more than one in the
        /// scene.
        /// </summary>
        public static BlockCrane instance;
        private int blockCount;

        private void Awake()
        {
            instance = this;

            defaultCraneHeight = transform.position.y;                                  // Get original height
            endHeight = topHeight = bottomHeight = transform.position;                  // Bobble keeps the crane's x and z
            currentBlockCreationDelay = BlockCreationDelay;                             // Current time for creating new block

            // Left and right sways are fixed reference rotations; currentSway is compared against
            // them by equality to know the direction, so it must always hold one of these two.
            leftSway = Quaternion.Euler(new Vector3(0, 0, -SwayAvgAngle));              // Rotate id direction left
            rightSway = Quaternion.Euler(new Vector3(0, 0, SwayAvgAngle));              // Rotate id direction right
            currentSway = leftSway;                                                     // Start from left by default

            currentMinSwayAngle = SwayMinAngleZ;
            currentMaxSwayAngle = SwayMaxAngleZ;
        }

        private void Start()
        {
            gameManager = GameManager.instance;
            poolManager = PoolManager.instance;
            uiManager = UIManager.instance;

            // With no block prefabs the crane stays idle; Update makes the same check.
            if (BlockList.Count == 0)
                return;
           
            if (gameManager.Ground == null)
                Debug.LogWarning("Ground object required");
            else
            {
                highestBlock = gameManager.Ground;
                // Zero delay lets the first block spawn on the first eligible frame instead of
                // waiting BlockCreationDelay.
                currentBlockCreationDelay = 0f;                                         // Immediately create a block
            }

            switch (gameManager.CraneMode)
            {
                case CraneMode.Swing:

                    CalculateBobbleHeight();                                                // Calculate new randomize height for each block
                    AdjustSwayAngle(false);                                                 // Change sway angle depending if its the first one
                    CalculateSwayAngle();                                                   // Calculate new sway

                    break;

                case CraneMode.Slide:

                    reachedBorder = true;
                    currentSlideSpeed = StartSlideSpeed;

                    // Start and end borders equal the current height, so vertical lerping holds
                    // the crane level until CalculateVerticalHeight first runs at a border.
                    if (HeightStart >= 0f)
                        currentStartVerticalBorder = currentEndVerticalBorder = transform.position.y;

                    break;
            }
        }

        /// <summary>
        /// Returns the mesh height of the first block after sorting and sets the scroll threshold
        /// to it. It must run before blocks are placed, because AddBlockHeight depends on
        /// WorldMoveOffset.
        /// </summary>
        public float Initialize()
        {
            // Sorting ascending by FromHeight is required by CreateBlock, which only ever steps to
            // the next index once the tower reaches that block's FromHeight.
            BlockList.Sort((Transform x, Transform y) =>
            {
                return x.GetComponent<Block>().FromHeight.CompareTo(y.GetComponent<Block>().FromHeight);    // Sort block object based on from height
            });

            // Pure white is treated as "no indicator", so choosing white disables that colour.
            usePerfectIndicatorColor = PerfectIndicatorColor == Color.white ? false : true;

            useGoodIndicatorColor = GoodIndicatorColor == Color.white ? false : true;

            // Set perfect and good indicator color
            if ((PerfectOffsetTolerance > 0f && usePerfectIndicatorColor) || (GoodOffsetTolerance > 0f && useGoodIndicatorColor))
            {
                defaultMaterial = new List<Material>();
                instanceMaterial = new List<Material>();

                for (int i = 0; i < BlockList.Count; i++)
                {
                    // Store default material
                    defaultMaterial.Add(BlockList[i].GetComponent<Renderer>().sharedMaterial);

                    // Make instance material so that each block can have their own material values
                    instanceMaterial.Add(new Material(BlockList[i].GetComponent<Renderer>().sharedMaterial));
                }
            }

            // A throwaway instance is used to read meshHeight and is destroyed straight after; it
            // never enters the pool.
            Transform spawnBlock = Instantiate(BlockList[0]);                        // Clone the first block prefab to get its height (as a template)

            float actualMeshHeight = spawnBlock.GetComponent<Block>().meshHeight;
            Destroy(spawnBlock.gameObject);

            // This overwrites any inspector value, so the world scrolls by exactly one block
            // height per block.
            WorldMoveOffset = actualMeshHeight;                     // Move the world when total height is higher tahn this amount
            worldMoveDistance = WorldMoveOffset;                     // Initial world move distance

            return actualMeshHeight;
        }

        private void Update()
        {
            if (BlockList.Count == 0)
                return;

            switch (gameManager.CraneMode)
            {
                case CraneMode.Swing:
                    Sway();
                    break;

                case CraneMode.Slide:
                    Slide();
                    break;
            }

            // Tap to drop
            if (Input.GetMouseButtonDown(0))
            {
                // Drop the block
                if (gameManager.gameActive && !gameManager.GetPointerOnUI())
                {
                    // Only one block is falling at a time, nothing else is updating when its falling
                    if (currentBlock != null && !blockFalling)
                    {
                        // addingHeight stays set until other code clears it after landing. Block
                        // creation waits on it, so the first block's height is counted before the
                        // next spawn.
                        blockFalling = true;
                        addingHeight = true;

                        currentBlock.parent = null;                                                                                             // Set its root at top to be independant
                        // The sine of PI times currentTime is the swing phase at release: 0 at
                        // either end of a swing and 1 mid-way. The last argument is -1 when
                        // heading left and +1 otherwise.
                        StartCoroutine(currentBlock.GetComponent<Block>().DropBlock(DropSpeed, DropAlignSpeed, Mathf.Sin(Mathf.PI * currentTime), currentSway == leftSway ? -1 : 1));

                        if (firstDeploy)
                        {
                            // The first block swings only at SwayStartAngleZ; the wider random
                            // range starts after it lands.
                            AdjustSwayAngle(true);      // Sway with max angle after the first block is dropped
                            firstDeploy = false;
                        }

                        currentBlock = null;                                                                                                    // No current block until new block is created

                        // Increase one point of speed per placed block
                        if (gameManager.CraneMode == CraneMode.Slide)
                            currentSlideSpeed = Mathf.Min(MaxSlideSpeed, currentSlideSpeed + SpeedIncrementPerBlock);
                    }
                }
            }

            if (currentBlock == null && gameManager.gameActive)
            {
                // The countdown keeps running while other movement blocks creation, so the next
                // block can appear as soon as all flags clear.
                currentBlockCreationDelay -= Time.deltaTime;

                // Before creating new block, make sure no other movement is happening
                switch (gameManager.CraneMode)
                {
                    case CraneMode.Swing:

                        if (!blockFalling && !environmentMoving && !addingHeight && currentBlockCreationDelay < 0f)
                        {
                            currentBlockCreationDelay = BlockCreationDelay;
                            CreateBlock();
                        }

                        break;

                    case CraneMode.Slide:

                        if (!blockFalling)
                        {
                            // With CreateBlockAtBorder set, a new block appears only once the
                            // crane has hit an edge, so it never spawns mid-slide.
                            if (!CreateBlockAtBorder || reachedBorder)
                            {
                                if (!environmentMoving && !addingHeight && currentBlockCreationDelay < 0f)
                                {
                                    currentBlockCreationDelay = BlockCreationDelay;
                                    CreateBlock();
                                }
                            }
                        }

                        break;
                }
            }
        }

        private void CreateBlock()
        {
            // After a collapse, respawn the prefab of the last dropped block (set in DropBlocks)
            // instead of advancing.
            if (overrideBlockIndex != -1)
            {
                currentBlockIndex = overrideBlockIndex;
                overrideBlockIndex = -1;
            }
            else if ((currentBlockIndex + 1 < BlockList.Count) && (BlockList[currentBlockIndex + 1].GetComponent<Block>().FromHeight <= totalHeight))
                currentBlockIndex += 1;

            Transform spawnObject = BlockList[currentBlockIndex];
            // The pooled block is parented to BlockSlot so it follows the crane until it is
            // dropped.
            currentBlock = poolManager.Spawn(spawnObject, BlockSlot.position, BlockSlot.rotation, BlockSlot);
            gameManager.PlayParticleFX(gameManager.BlockSpawned, BlockSlot, BlockSlot.position + ParticleFXOffset);      // Particle FX

            Block newBlock = currentBlock.GetComponent<Block>();
            newBlock.indexID = BlockList.IndexOf(spawnObject);

            // Example: a mesh 2 units high moves down 1, so its top sits at the slot.
            currentBlock.Translate(Vector3.down * newBlock.meshHeight / 2f);                    // Translate half its height down for the center pivot point
            currentBlock.name = spawnObject.name + " " + blockCount;
            blockCount ++;
        }

        /// <summary>
        /// blockHeight is negative when blocks are knocked off, which scrolls the world back up.
        /// newBlock becomes the highest block, even when it is the block below a removed one.
        /// </summary>
        public void AddBlockHeight(float blockHeight, Transform newBlock)
        {
            totalHeight += blockHeight;                                                     // Increase total height by one block's height
         
            if (gameManager.Skybox != null)
               gameManager.SetSkyboxIndex(totalHeight);

            // Move enviroment object when total height is higher than a custom value and more than the mesh height
            if ((totalHeight > WorldMoveOffset && blockHeight > 0f) || (totalHeight > (WorldMoveOffset - 1f) && blockHeight < 0f))
            {
                worldMoveDistance += blockHeight;                                           // Add height on block fall
                // Queues the excess over one block height as a scroll amount. Example: offset 2,
                // distance 2, plus a 2-unit block gives 4, which queues 2 and folds back to 2.
                environmentPositions.Enqueue(worldMoveDistance - WorldMoveOffset);

                // Wraps the accumulator by one offset in either direction so it stays near
                // WorldMoveOffset; at exactly the offset it is left as is.
                if (worldMoveDistance > WorldMoveOffset)                                    // Clamp down worldMoveDistance
                    worldMoveDistance -= WorldMoveOffset;
                else if (worldMoveDistance < WorldMoveOffset)
                    worldMoveDistance += WorldMoveOffset;

                // Move environment slowly when add height
                if (!environmentMoving)
                    StartCoroutine(MoveEnvironment());
            }
            highestBlock = newBlock;
        }

        /// <summary>
        /// Only one instance runs at a time, guarded by environmentMoving. Heights queued while it
        /// runs are merged into the next loop pass.
        /// </summary>
        IEnumerator MoveEnvironment()
        {
            // Checking can be perform
            environmentMoving = true;
            // Waits one frame so heights queued in the same frame are batched into one move.
            yield return null;

            while (environmentPositions.Count > 0)
            {
                int totalChildObject = gameManager.Environment.childCount;          // Total childs in environment object

                // Resizes the cached position lists to match the current number of environment
                // children, which changes as objects spawn or despawn.
                if (currentEnvironmentPosition.Count < totalChildObject && newEnvironmentPosition.Count < totalChildObject)
                {
                    while (currentEnvironmentPosition.Count != totalChildObject && newEnvironmentPosition.Count != totalChildObject)
                    {
                        currentEnvironmentPosition.Add(Vector3.zero);
                        newEnvironmentPosition.Add(Vector3.zero);
                    }
                }
                else if (currentEnvironmentPosition.Count > totalChildObject && newEnvironmentPosition.Count > totalChildObject)
                {
                    while (currentEnvironmentPosition.Count != totalChildObject && newEnvironmentPosition.Count != totalChildObject)
                    {
                        currentEnvironmentPosition.RemoveAt(currentEnvironmentPosition.Count - 1);
                        newEnvironmentPosition.RemoveAt(newEnvironmentPosition.Count - 1);
                    }
                }

                // The queue is drained into one total; more queued blocks make the slide take
                // proportionally longer, keeping speed per block constant.
                int totalBlocks = environmentPositions.Count;                           // Tracking multi height tempering
                float moveAmount = 0f;

                while (environmentPositions.Count > 0)
                    moveAmount += environmentPositions.Dequeue();                       // Clear out the queue

                for (int i = 0; i < totalChildObject; i++)
                {
                    currentEnvironmentPosition[i] = gameManager.Environment.GetChild(i).position;
                    Vector3 newPosition = currentEnvironmentPosition[i];
                    newPosition.y -= moveAmount;
                    newEnvironmentPosition[i] = newPosition;
                }

                float time = 0f;                                                            // Count slide amount
                while (time <= 1f && totalBlocks > 0)
                {
                    time += Time.deltaTime * WorldMoveSpeed / totalBlocks;                  // Divide by total blocks to get a smooth sliding effect
                    for (int i = 0; i < gameManager.Environment.childCount; i++)
                    {
                        Transform currentObject = gameManager.Environment.GetChild(i);
                        currentObject.position = Vector3.Lerp(currentEnvironmentPosition[i], newEnvironmentPosition[i], time);

                        // Environment objects below the horizon are despawned after the slide, but
                        // blocks are skipped. Blocks are despawned through the lowestBlock chain
                        // below instead. The check is an exact equality against BlockLayer, so it
                        // only matches when BlockLayer holds one single layer bit.
                        if (currentObject.position.y < gameManager.RemoveHorizon && (1 << currentObject.gameObject.layer) != gameManager.BlockLayer)
                        {
                            // Despawning is deferred until after the slide because it would
                            // reparent children and shift GetChild indices mid-loop.
                            objectToRemove.Push(currentObject);                         // Save it in queue and remove it later to not multi thread
                        }
                    }

                    for (int i = 0; i < gameManager.Background.childCount; i++)
                    {
                        Vector3 objectPosition = gameManager.Background.GetChild(i).position;

                        if (moveAmount > 0f)
                        {
                            // Background objects move at a fixed rate rather than by moveAmount,
                            // and only the sign of the total is used.
                            objectPosition.y -= Time.deltaTime * WorldMoveSpeed / totalBlocks;
                        }
                        else
                        {
                            objectPosition.y += Time.deltaTime * WorldMoveSpeed / totalBlocks;
                        }

                        Transform currentObject = gameManager.Background.GetChild(i);
                        currentObject.position = objectPosition;

                        if (currentObject.position.y < gameManager.RemoveHorizon)
                            objectToRemove.Push(currentObject);
                    }
                    yield return null;
                }
            }

            // Remove all blocks that are not visible and reset the height
            while (lowestBlock != null)
            {
                Block currentLowestBlock = lowestBlock.GetComponent<Block>();

                if (lowestBlock.position.y < gameManager.RemoveHorizon)
                {
                    currentLowestBlock.Despawn();
                    lowestBlock = currentLowestBlock.nextBlock;
                }
                else
                {
                    // If current last block index is not base
                    if (currentLowestBlock.previousBlock != gameManager.Ground)
                        currentLowestBlock.previousBlock = null;

                    break;
                }
            }

            // Remove all blocks that are not visible and reset the height
            while (objectToRemove.Count > 0)
                poolManager.Despawn(objectToRemove.Pop());

            environmentMoving = false;
        }

        private Stack<Transform> objectToRemove = new Stack<Transform>();               // A stack to get new position and delete unused object

        private void Slide()
        {
            // On the first frame of a drop the crane switches to ExitSpeed. The normal speed is
            // cached and restored at the next border.
            if (blockFalling)
            {
                if (reachedBorder)
                {
                    reachedBorder = false;

                    if (ExitSpeed > 0)
                    {
                        cacheSlideSpeed = currentSlideSpeed;
                        currentSlideSpeed = ExitSpeed;

                    }
                }
            }

            if (blockFalling || !gameManager.gameActive)
                return;

            Vector3 nextPosition = transform.position;

            // Before the first block has landed, the crane is pinned at x = 0 and counts as at a
            // border, so spawning is never blocked.
            if (firstDeploy)
            {
                nextPosition.x = 0f;
                reachedBorder = true;
                transform.position = nextPosition;

                currentSlideSpeed = StartSlideSpeed;

            }
            else
            {
                float translateSpeed = (currentSway == leftSway ? -Time.deltaTime : Time.deltaTime) * currentSlideSpeed;
                nextPosition.x += translateSpeed;
                nextPosition.x = Mathf.Clamp(nextPosition.x, -EdgeBorder, EdgeBorder);

                // A negative HeightStart turns off vertical drift. Otherwise drift starts once the
                // tower reaches HeightStart.
                if (HeightStart >= 0f)
                {
                    if ((HeightStart <= totalHeight))
                    {
                        verticalTime += Mathf.Abs(translateSpeed);
                        // verticalTime is the distance travelled, so the lerp completes over one
                        // full crossing of 2 × EdgeBorder.
                        nextPosition.y = Mathf.Lerp(currentStartVerticalBorder, currentEndVerticalBorder, verticalTime / (EdgeBorder * 2f));
                    }
                }
                transform.position = nextPosition;

                if (Mathf.Abs(nextPosition.x) >= EdgeBorder)
                {
                    reachedBorder = true;
                    // Reversing also flips currentSway, which Slide reuses as its left/right flag.
                    currentSway = currentSway == leftSway ? rightSway : leftSway;

                    if (ExitSpeed > 0 && currentSlideSpeed == ExitSpeed)
                    {
                        currentSlideSpeed = cacheSlideSpeed;
                    }
                    if (HeightStart >= 0f)
                    {
                        if (HeightStart <= totalHeight)
                        {
                            CalculateVerticalHeight();
                            verticalTime = 0f;
                        }
                    }

                    // Starts increasing slide speed when reach border
                    currentSlideSpeed = Mathf.Min(MaxSlideSpeed, currentSlideSpeed + SpeedIncrementPerBorder);
                }
            }
        }

        private void CalculateVerticalHeight()
        {
            // The start of the range jumps at each border instead of carrying on from the current
            // height, so the crane can snap vertically there.
            currentStartVerticalBorder = Random.Range(MinBottomBorder, MaxTopBorder);        // Clamped by setting this

            // Randomize another direction
            if (Random.value > 0.5f)
                currentEndVerticalBorder = Random.Range(currentStartVerticalBorder, MaxTopBorder);
            else
                currentEndVerticalBorder = Random.Range(currentStartVerticalBorder, MinBottomBorder);
        }

        private void Sway()
        {
            if (currentTime <= 1f)
            {
                currentTime += Time.deltaTime * SwaySpeed;
                float nextTime = currentTime / 1f;                      // Make it lerp from 0 - 1 value
                // Smoothstep easing: t² × (3 − 2t), so 0.5 maps to 0.5 and motion eases at both
                // ends.
                nextTime = nextTime * nextTime * (3f - 2f * nextTime);
                transform.rotation = Quaternion.Lerp(startSway, endSway, nextTime);
            }
            else    // When reach one way, randomly change another way
            {
                currentTime = 0f;

                currentSway = currentSway == leftSway ? rightSway : leftSway;
                CalculateSwayAngle();
            }

            if (heightTime <= 1f)
            {
                heightTime += Time.deltaTime * BobbleSpeed;
                float nextTime = heightTime / 1f;                                   // Make it lerp from 0 - 1 value
                nextTime = nextTime * nextTime * (3f - 2f * nextTime);
                transform.position = Vector3.Lerp(startHeight, endHeight, nextTime);
            }
            else    // When reach one way, randomly change another way
            {
                heightTime = 0f;
                CalculateBobbleHeight();
            }
        }

        public void AdjustSwayAngle(bool useMaxAngle)
        {
            if (useMaxAngle)    // Change to max random value after first block is deployed
            {
                currentMinSwayAngle = SwayMinAngleZ;
                currentMaxSwayAngle = SwayMaxAngleZ;
            }
            else                // Reset when game starts
            {
                // The reset path also clears firstDeploy and lowestBlock, so it doubles as the
                // restart after the tower falls down to the ground.
                firstDeploy = true;
                lowestBlock = null;

                currentMinSwayAngle = SwayStartAngleZ;
                // Min and max are equal, so the first swing uses exactly SwayStartAngleZ.
                currentMaxSwayAngle = SwayStartAngleZ;
            }

            currentTime = 0f;
            CalculateSwayAngle();
        }

        private void CalculateSwayAngle()
        {
            Vector3 euler = endSway.eulerAngles;

            // Randomize rotation angle with existing offsets
            euler.z = currentSway == leftSway ? Random.Range(-currentMinSwayAngle, -currentMaxSwayAngle) : Random.Range(currentMinSwayAngle, currentMaxSwayAngle);
            euler.x = Random.Range(-SwayAngleXOffset, SwayAngleXOffset);
            euler.y = Random.Range(-SwayAngleYOffset, SwayAngleYOffset);
            endSway = Quaternion.Euler(euler);

            // Use last block's rotation as start rotation
            startSway = transform.rotation;
        }

        private void CalculateBobbleHeight()
        {
            startHeight = transform.position;

            // Randomize movement position with existing offsets
            if (endHeight == bottomHeight)
            {
                topHeight.y = defaultCraneHeight + Random.Range(BobbleDistanceMin, BobbleDistanceMax);
                endHeight = topHeight;
            }
            else
            {
                bottomHeight.y = defaultCraneHeight - Random.Range(BobbleDistanceMin, BobbleDistanceMax);
                endHeight = bottomHeight;
            }

            // The speed drifts by a random walk each cycle with no clamp. Over time it can wander
            // far from the inspector value, including to zero or below.
            BobbleSpeed = Random.Range(BobbleSpeed - BobbleSpeedOffset, BobbleSpeed + BobbleSpeedOffset);
        }

        /// <summary>
        /// Rebuilds the running offset from the top MisallignmentAverageBlocks minus offset blocks,
        /// stopping at the ground or a cut link. The first call resets the total.
        /// </summary>
        public void RecalculateAvgBlockOffset(int offset = 0)
        {
            // Recalculate the average of the previous blocks
            Block currentBlock = highestBlock.GetComponent<Block>();
            if (currentBlock == null)
                return;

            for (int i = 0; i < MisallignmentAverageBlocks - offset; i++)
            {
                if (i == 0)
                    CalculateAvgBlockOffset(currentBlock.direction, currentBlock.misallignmentPercent, null, false, true);
                else
                    CalculateAvgBlockOffset(currentBlock.direction, currentBlock.misallignmentPercent, null);

                if (currentBlock.previousBlock == gameManager.Ground || currentBlock.previousBlock == null)
                    break;

                currentBlock = currentBlock.previousBlock.GetComponent<Block>();
            }
        }

        /*
         * Calculate misallign average percent
         * Add to the amount if same direction
         * Minus to the amount if other direction
         * If minus until lower than zero, that mean direction is changed
         */
        public bool CalculateAvgBlockOffset(Vector3 direction, float percent,
            Block placedBlock, bool inverse = false, bool reset = false)
        {
            if (reset)
                currentBlockOffset = 0f;

            if (!inverse)
            {
                if (direction == currentBlockOffsetDirection)
                {
                    currentBlockOffset += percent;
                }
                else
                {
                    // An opposite direction subtracts. If the result goes negative, the direction
                    // flips and the magnitude carries over. Example: 30 right, then 50 left, gives
                    // 20 left.
                    float newValue = currentBlockOffset - percent;

                    if (newValue < 0)
                        currentBlockOffsetDirection = direction;

                    currentBlockOffset = Mathf.Abs(newValue);
                }

                // Mark as over weighted
                if (currentBlockOffset >= DropMisallignmentAverage)
                {
                    if (placedBlock != null)
                    {
                        StartCoroutine(DropBlocks(currentBlockOffset, placedBlock));
                        gameManager.MisplacedBlock(highestBlock);
                    }

                    return false;
                }
            }
            else
            {
                if (direction == currentBlockOffsetDirection)
                {
                    // The inverse path undoes a block's earlier contribution when that block is
                    // removed.
                    float newValue = currentBlockOffset - percent;
                    if (newValue < 0)
                        currentBlockOffsetDirection = direction == Vector3.left ? Vector3.right : Vector3.left;

                    currentBlockOffset = Mathf.Abs(newValue);
                }
                else
                {
                    currentBlockOffset += percent;
                }
            }

            return true;
        }

        /// <summary>
        /// Removes blocks from the top down, subtracting their height and points. It stops at the
        /// ground, or once the extra misalignment is used up, or when the block below would no
        /// longer exceed the maximum. At least one block below the placed one is always removed.
        /// </summary>
        public IEnumerator DropBlocks(float misallignmentPercent, Block placedBlock)
        {
            if (placedBlock == null)
                yield break;

            blockFalling = true;
            blockFallingMulti = true;

            // Example: 80% average with a 50% maximum gives 30 extra; each 20% removes one more
            // block.
            float extraMisallignment = misallignmentPercent - MaxMisallignmentPercent;               // Count how many blocks to remove
            yield return null;

            Queue<Block> affectedBlocks = new Queue<Block>();                       // Save all affected blocks for explosion purpose
            affectedBlocks.Enqueue(placedBlock);

            while (highestBlock != gameManager.Ground)
            {
                Block topBlock = highestBlock.GetComponent<Block>();

                affectedBlocks.Enqueue(topBlock);
                AddBlockHeight(-topBlock.meshHeight, topBlock.previousBlock);               // Minus height for the lifting effect
                // Minus point
                gameManager.currentScore -= topBlock.Points;
                uiManager.SetScore(string.Format("{0:0}", gameManager.currentScore));

                if (topBlock.previousBlock == gameManager.Ground)
                {
                    highestBlock = gameManager.Ground;
                    break;
                }
                else if (extraMisallignment <= 0 || topBlock.previousBlock.GetComponent<Block>().misallignmentPercent + DropPerMisallignmentPercent <= MaxMisallignmentPercent)
                    break;

                extraMisallignment -= DropPerMisallignmentPercent;
            }

            // Drop all affected blocks
            while (affectedBlocks.Count > 0)
            {
                Block block = affectedBlocks.Dequeue();
                StartCoroutine(block.AutoDestroy());                                        // Count the remaining block to disappear

                Rigidbody exBlockRigidbody = block.GetComponent<Rigidbody>();               // Check for rigidbody and add one if missing
                if (exBlockRigidbody == null)
                    exBlockRigidbody = block.gameObject.AddComponent<Rigidbody>();

                Collider exBlockCollider = block.GetComponent<Collider>();                  // Check for collider and add one if missing
                if (exBlockCollider == null)
                    exBlockCollider = block.gameObject.AddComponent<BoxCollider>();

                exBlockCollider.isTrigger = false;

                if (exBlockRigidbody != null && DropExplosionImpact > 0f)
                {
                    Vector3 explosionDirection = block.direction;

                    if (explosionDirection == Vector3.zero)
                        explosionDirection.x = Random.Range(0, 2) == 0 ? -1 : 1;

                    // Add some random explosion impact when block is dropped
                    exBlockRigidbody.AddExplosionForce(
                        Random.Range(DropExplosionImpact / 1.25f, DropExplosionImpact * 1.25f),
                        block.transform.position - explosionDirection,
                        0f);
                    exBlockRigidbody.AddTorque(new Vector3(0f, 0f, explosionDirection == Vector3.right ? -1 : 1) *
                                                            Random.Range(DropRotationImpact / 2f, DropRotationImpact * 2f));
                }

                if (block.previousBlock != gameManager.Ground)
                    CalculateAvgBlockOffset(block.direction, block.misallignmentPercent, null, true);
                else
                    AdjustSwayAngle(false);                                                     // Reset angle

                // Each dequeued block overwrites this, so the last one removed, the lowest, sets
                // the next prefab.
                overrideBlockIndex = block.indexID;
            }

            blockFalling = false;
            blockFallingMulti = false;

            // Run after the flags clear so the running average reflects only the blocks that
            // remain.
            RecalculateAvgBlockOffset();

            gameManager.RemoveBlock();
        }
    }
}
