/*
 * Drives one stacking block from release to placement. Awake measures the mesh and sets up a
 * trigger collider and a kinematic body, and Start builds the pivot objects. DropBlock, run as a
 * coroutine, moves the block down by hand while easing in sideways momentum and straightening its
 * rotation. The drop ends when a raycast or trigger names the block it landed on, or fails when
 * the lifetime runs out or the block meets the ground above the first layer. CheckBlockPlacement
 * then grades the offset against the crane's tolerances and reports to the crane and game manager.
 * Despawn and Reset return the block to the pool ready for another drop.
 */
using System.Collections;

using UnityEngine;

namespace VALRINIA.BlockTower
{
	public class Block : MonoBehaviour
	{
		[Header("Settings")]
		public float Points;
		public float CashReward = 2;
		public float FromHeight;

		/// <summary>
		/// Seconds left before a falling block counts as lost; DropBlock and AutoDestroy count it
		/// down, and OnTriggerEnter zeroes it to force a failure.
		/// </summary>
		private float currentLifeTime;

		private Transform topBlock;
		private Transform collidedBlock;

		private Renderer materialRenderer;

		/// <summary>
		/// Last downward raycast result; DropBlock writes it every frame, and OnTriggerEnter and
		/// CheckBlockPlacement read whatever the latest frame left here.
		/// </summary>
		private RaycastHit hit;

		internal int indexID;
		/// <summary>
		/// Filled in Awake; used as the half-height spacing when snapping onto, or measuring
		/// against, another block.
		/// </summary>
		internal float meshHeight;
		internal float meshWidth;

		/// <summary>
		/// Offset from the supporting block as a percentage of this block's width.
		/// </summary>
		internal float misallignmentPercent = 0;
		internal Vector3 direction;

		internal Transform previousBlock;
		internal Transform nextBlock;
		internal Transform perfectPositionT;

		/// <summary>
		/// Parent created in Start; DropBlock moves it to the world origin and reparents the block
		/// under it.
		/// </summary>
		internal Transform mainPivot;

		private GameManager gameManager;
		private PoolManager poolManager;
		private BlockCrane blockCrane;

		void Awake()
		{
			Mesh mesh = GetComponent<MeshFilter>().sharedMesh;

			Bounds bounds = mesh.bounds;
			// World-space size is the mesh bounds times the lossy scale, e.g. a 1-unit-tall mesh
			// scaled 2 in Y gives a height of 2.
			meshHeight = bounds.size.y * transform.lossyScale.y;
			meshWidth = bounds.size.x * transform.lossyScale.x;

			// With no Points set, a block scores its own height, so taller blocks are worth more.
			if (Points <= 0)
			{
				Points = meshHeight;
			}

			BoxCollider trigger = GetComponent<BoxCollider>();
			Rigidbody body = GetComponent<Rigidbody>();

			// The collider is kept a trigger so contacts arrive through OnTriggerEnter, and the
			// body is kinematic so gravity never moves it; DropBlock positions the block itself.
			if (trigger != null)
			{
				trigger.isTrigger = true;
			}
			else
			{
				Debug.LogWarning("Box collider missing on block " + name);
			}

			if (body != null)
			{
				body.useGravity = true;
				body.isKinematic = true;
			}
			else
			{
				Debug.LogWarning("Rigidbody missing on block " + name);
			}
		}

		void Start()
		{
			gameManager = GameManager.instance;
			poolManager = PoolManager.instance;
			blockCrane = BlockCrane.instance;

			currentLifeTime = blockCrane.BlockLifetime;
			gameObject.layer = gameManager.blockIntLayer;

			mainPivot = new GameObject("Block").transform;

			mainPivot.SetParent(gameManager.Environment);
			mainPivot.gameObject.layer = gameObject.layer;

			perfectPositionT = new GameObject("Block Pivot").transform;
			perfectPositionT.SetParent(mainPivot);

			// Only HighlightBlock uses the renderer, so it is cached only when an indicator colour
			// is enabled with a positive tolerance.
			if ((blockCrane.PerfectOffsetTolerance > 0 && blockCrane.usePerfectIndicatorColor)
				|| (blockCrane.GoodOffsetTolerance > 0 && blockCrane.useGoodIndicatorColor))
			{
				materialRenderer = GetComponentInChildren<Renderer>();
			}
		}

		/// <summary>
		/// Drops block based on drop speed and allignment
		/// </summary>
		/// <param name="dropSpeed">Drop speed</param>
		/// <param name="dropAlignSpeed">Align to previous placed block</param>
		/// <param name="blockMomentum">Displacement amount based on dropMomentum</param>
		/// <param name="momentumDirection">Direction of displacement</param>
		/// <returns></returns>
		public IEnumerator DropBlock(float dropSpeed, float dropAlignSpeed, float blockMomentum, int momentumDirection)
		{
			mainPivot.position = Vector3.zero;

			// topBlock is captured once; the loop below ends only when collidedBlock becomes this
			// same transform.
			topBlock = blockCrane.highestBlock;
			transform.SetParent(mainPivot);
			transform.position = new Vector3(transform.position.x, transform.position.y, blockCrane.DropConstraintZ ? 0 : transform.position.z);

			bool stacked = false;
			
			float allignTime = 0;
			Quaternion blockStartRotation = transform.rotation;

			float momentumTime = 0;
			float momentumAmountStart = transform.position.x;
			// Sideways drift target: start x 1, blockMomentum 0.5, direction -1 and DropMomentumX
			// 4 give an end x of -1. The first block, dropped onto the ground, gets no drift.
			float momentumAmountEnd = transform.position.x + (blockMomentum * momentumDirection * blockCrane.DropMomentumX);

			if (blockCrane.highestBlock == gameManager.Ground)
			{
				momentumAmountEnd = transform.position.x;
			}

			Vector3 dropPosition = transform.position;

			// Runs until something sets collidedBlock to topBlock, or until a failure ends the drop.
			while (topBlock != collidedBlock)
			{
				// OnTriggerEnter setting the lifetime to 0 makes this check fail on the next
				// frame.
				currentLifeTime -= Time.deltaTime;

				if (currentLifeTime < 0)
				{
					SetBlockFalling(false);
					StartCoroutine(LateDespawn());

					blockCrane.addingHeight = false;
					gameManager.MisplacedBlock(transform);
					yield break;
				}

				dropPosition += (dropSpeed * Vector3.down * Time.deltaTime);

				// Drop on ground
				Collider[] collider = Physics.OverlapSphere(transform.position, meshHeight / 2 + 0.01f, gameManager.ObstacleMask);

				// Touching the ground once the tower has height means the block missed the stack;
				// it is despawned a frame later and the run ends through MisplacedBlock.
				for (int i = 0; i < collider.Length; ++i)
				{
					if (collider[i].transform == gameManager.Ground && blockCrane.totalHeight > 0)
					{
						SetBlockFalling(false);
						StartCoroutine(LateDespawn());

						blockCrane.addingHeight = false;
						gameManager.MisplacedBlock(transform);
						yield break;
					}
				}

				Physics.Raycast(transform.position, -Vector3.up * meshHeight, out hit);

				if (hit.transform == blockCrane.highestBlock)
				{
					// Placed on top of another block
					if (dropPosition.y <= hit.point.y + meshHeight / 2 && blockCrane.blockFalling)
					{
						// Snaps the block so its bottom rests on the hit point, half its height
						// above the surface.
						dropPosition = hit.point + hit.transform.up * (meshHeight / 2);

						collidedBlock = hit.transform;
						SetBlockFalling(false);

						// A landing on the ground is accepted without grading: the block becomes
						// the lowest block and previousBlock points at the ground.
						if (blockCrane.highestBlock == gameManager.Ground)
						{
							stacked = true;

							gameManager.PlayBlockPlacementSFX(0, transform.position);
							gameManager.PlayParticleFX(gameManager.BlockGroundPlaced, gameManager.Ground, hit.point);

							blockCrane.lowestBlock = transform;

							previousBlock = gameManager.Ground;

							StartCoroutine(CameraShake.instance.ShakeCamera());
						}
					}
				}

				// Momentum and rotation are each eased over a normalised time from 0 to 1; e.g.
				// DropMomentumSpeed 2 reaches the end x after half a second. Neither updates once
				// its time passes 1.
				if (momentumTime <= 1)
				{
					momentumTime += Time.deltaTime * blockCrane.DropMomentumSpeed;
					dropPosition.x = Mathf.Lerp(momentumAmountStart, momentumAmountEnd, momentumTime);
				}

				// The momentum x set just above replaces the horizontal part of any snap, while y
				// keeps the fall or snap.
				transform.position = dropPosition;

				if (allignTime <= 1)
				{
					allignTime += Time.deltaTime * dropAlignSpeed;
					transform.rotation = Quaternion.Lerp(blockStartRotation, Quaternion.identity, allignTime);
				}

				yield return null;
			}

			// Every failure inside the loop has already exited; a null collidedBlock here means
			// topBlock was null too, so nothing was landed on.
			if (collidedBlock == null)
			{
				yield break;
			}

			// Alignment
			transform.rotation = collidedBlock.rotation;

			// A landing on another block is graded, with RecalculateAvgBlockOffset(1) run before
			// CheckBlockPlacement.
			if (!stacked && collidedBlock != null)
			{
				blockCrane.RecalculateAvgBlockOffset(1);

				stacked = CheckBlockPlacement(collidedBlock);
			}

			if (stacked)
			{
				// With auto-align, a perfect landing is moved to sit centred on the block below,
				// spaced by the two half-heights.
				if (blockCrane.PerfectAutoAllign && collidedBlock != null && collidedBlock != gameManager.Ground
					&& misallignmentPercent <= blockCrane.PerfectOffsetTolerance)
				{
					transform.position = collidedBlock.position
						+ collidedBlock.up * (collidedBlock.GetComponent<Block>().meshHeight / 2
						+ meshHeight / 2);
				}

				blockCrane.AddBlockHeight(meshHeight, transform);
				gameManager.PlaceBlock(this);
			}

			// Cleared on every path that reaches the end, including a rejected placement.
			blockCrane.addingHeight = false;
		}

		/// <summary>
		/// Catches landings the raycast misses. It is ignored once collidedBlock is set, when no
		/// drop is running, while several blocks fall, or when the raycast has already hit the top
		/// face of the highest block.
		/// </summary>
		private void OnTriggerEnter(Collider other)
		{
			// Placed on top of another block during falling animation
			if (collidedBlock == null && topBlock != null && blockCrane.blockFalling
				&& !blockCrane.blockFallingMulti && !(hit.transform == blockCrane.highestBlock && hit.normal == hit.transform.up))
			{
				// collidedBlock is set even for a collider on another layer, which then stops
				// later triggers until the raycast replaces it.
				collidedBlock = other.transform;

				if (collidedBlock.gameObject.layer == gameObject.layer)
				{
					SetBlockFalling(false);

					// Touching any block other than the top one ends the drop as a failure on the
					// next frame, through the lifetime check.
					if (collidedBlock != topBlock)
					{
						currentLifeTime = 0;
					}
				}
			}
		}

		/// <summary>
		/// Calls after SetBlockFalling(false), handling perfect, good, partially placed, or failed placement.
		/// Calls CalculateAvgBlockOffset, and DropBlocks when placement failed
		/// </summary>
		/// <param name="collidedBlock">Block before current block</param>
		/// <returns></returns>
		private bool CheckBlockPlacement(Transform collidedBlock)
		{
			// Links the two blocks both ways before grading.
			previousBlock = collidedBlock;

			collidedBlock.GetComponent<Block>().nextBlock = transform;

			Vector3 previousBlockSide = collidedBlock.position + collidedBlock.up * (collidedBlock.GetComponent<Block>().meshHeight / 2);
			Vector3 currentBlockSide = transform.position - transform.up * (meshHeight / 2);

			float distance = Vector3.Distance(previousBlockSide, currentBlockSide);

			// Distance from the top centre of the block below to this block's bottom centre, as a
			// share of width: a 0.5 offset on a 2-wide block gives 25.
			misallignmentPercent = distance / meshWidth * 100;

			if (blockCrane.PerfectAutoAllign && misallignmentPercent <= blockCrane.PerfectOffsetTolerance)
			{
				misallignmentPercent = 0;
			}

			// Right when this block sits further right than the one below.
			direction = previousBlockSide.x < currentBlockSide.x ? Vector3.right : Vector3.left;

			// A false result from the crane rejects the placement with no effects played here.
			if (blockCrane.CalculateAvgBlockOffset(direction, misallignmentPercent, this))
			{
				// At or past the maximum, the crane's DropBlocks takes over and the run ends.
				if (misallignmentPercent >= blockCrane.MaxMisallignmentPercent)
				{
					StartCoroutine(blockCrane.DropBlocks(misallignmentPercent, this));
					gameManager.MisplacedBlock(blockCrane.highestBlock);

					return false;
				}

				// Perfect is checked before good: with tolerances 5 and 15, an offset of 4 is
				// perfect, 10 is good and 20 is plain.
				if (misallignmentPercent <= blockCrane.PerfectOffsetTolerance)
				{
					if (blockCrane.usePerfectIndicatorColor)
					{
						StartCoroutine(HighlightBlock(blockCrane.PerfectIndicatorColor));
					}

					gameManager.PlayBlockPlacementSFX(3, transform.position);
					gameManager.PlayParticleFX(gameManager.BlockPerfectPlaced, transform, hit.point);
				}
				else if (misallignmentPercent <= blockCrane.GoodOffsetTolerance)
				{
					if (blockCrane.useGoodIndicatorColor)
					{
						StartCoroutine(HighlightBlock(blockCrane.GoodIndicatorColor));
					}

					gameManager.PlayBlockPlacementSFX(2, transform.position);
					gameManager.PlayParticleFX(gameManager.BlockGoodPlaced, transform, hit.point);
				}
				else
				{
					if (direction == Vector3.right)
					{
						gameManager.PlayParticleFX(gameManager.BlockPlaced, transform, hit.point);
					}
					else
					{
						// The placement effect is turned 180 degrees for leftward offsets.
						gameManager.PlayParticleFX(gameManager.BlockPlaced, transform, hit.point, Quaternion.Euler(0, 180, 0));
					}
				}

				// The normal placement sound plays for every accepted placement, after any perfect
				// or good sound.
				gameManager.PlayBlockPlacementSFX(1, transform.position);

				return true;
			}

			return false;
		}

		private void SetBlockFalling(bool value)
		{
			blockCrane.blockFalling = value;

			if (!value)
			{
				// Removing the body stops physics acting on the block; Reset adds a new one before
				// reuse.
				Destroy(GetComponent<Rigidbody>());
			}
		}

		/// <summary>
		/// Change to desired highlight color
		/// </summary>
		/// <param name="highlightColor">Color</param>
		/// <returns></returns>
		public IEnumerator HighlightBlock(Color highlightColor)
		{
			// Fades the instance material towards the highlight colour and back, each half taking
			// about a third of a second at 3 units per second, then puts the default material
			// back. Needs materialRenderer, which Start sets only under the indicator conditions.
			Material material = blockCrane.instanceMaterial[indexID];
			Color defaultColor = material.color;

			materialRenderer.material = blockCrane.instanceMaterial[indexID];

			float time = 0;
			while (time <= 1)
			{
				time += Time.deltaTime * 3;
				material.color = Color.Lerp(defaultColor, highlightColor, time);

				yield return null;
			}

			time = 0;
			while (time <= 1)
			{
				time += Time.deltaTime * 3;
				material.color = Color.Lerp(highlightColor, defaultColor, time);

				yield return null;
			}

			materialRenderer.material = blockCrane.defaultMaterial[indexID];
		}

		/// <summary>
		/// Return to pool based on BlockLifetime
		/// </summary>
		/// <returns></returns>
		public IEnumerator AutoDestroy()
		{
			// Restarts the lifetime so a placed block returns to the pool BlockLifetime seconds
			// from now.
			currentLifeTime = blockCrane.BlockLifetime;

			while (currentLifeTime > 0)
			{
				currentLifeTime -= Time.deltaTime;

				yield return null;
			}

			StartCoroutine(LateDespawn());
		}

		private IEnumerator LateDespawn()
		{
			// Despawn is deferred by one frame.
			yield return null;
			Despawn();
		}

		/// <summary>
		/// Return to pool
		/// </summary>
		public void Despawn()
		{
			Reset();
			poolManager.Despawn(transform);
		}

		/// <summary>
		/// Prepare for reuse
		/// </summary>
		public void Reset()
		{
			// Does nothing before Start has run, since blockCrane is still null then.
			if (blockCrane != null)
			{
				currentLifeTime = blockCrane.BlockLifetime;
				hit = new RaycastHit();
				direction = Vector3.left;
				misallignmentPercent = 0;

				topBlock = null;
				collidedBlock = null;

				// Restores the trigger collider and the kinematic, gravity-on body that Awake sets
				// up, re-adding the body that SetBlockFalling removed.
				Collider collider = transform.GetComponent<BoxCollider>();

				if (collider == null)
				{
					collider = gameObject.AddComponent<BoxCollider>();
				}

				if (collider.isTrigger == false)
				{
					collider.isTrigger = true;
				}

				Rigidbody body = transform.GetComponent<Rigidbody>();

				if (body == null)
				{
					body = gameObject.AddComponent<Rigidbody>();
				}

				if (body.useGravity == false)
				{
					body.useGravity = true;
				}

				if (body.isKinematic == false)
				{
					body.isKinematic = true;
				}
			}
		}
	}
}
