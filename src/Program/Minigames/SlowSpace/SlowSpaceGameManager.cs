/*
 * Runs one session of a survival minigame in a UI play area: it awards time-based and hit-based
 * score, unlocks projectile types as score rises, and spawns them from pooled objects at edges,
 * corners or inner points. EnableProjectileSpawning starts one coroutine that optionally plays
 * scripted initial levels, grants the first ticket, then starts two endless loops: one for single
 * random spawns and one for occasional same-type mobs. Spawn positions are spread out by per-kind
 * caches of recent positions and an edge rotation, and are biased toward the ship once it stays
 * still. DisableProjectileSpawning stops every coroutine and clears the pool, the projectile
 * children and the caches. The static overlap helpers support collision checks elsewhere.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Program.Minigames.SlowSpace.Projectiles;
using Program.Minigames.SlowSpace.Wave;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace Program.Minigames.SlowSpace
{
    public class SlowSpaceGameManager : MonoBehaviour
    {
        /// <summary>
        /// Score added for each whole second of play while spawning is enabled; see Update.
        /// </summary>
        [SerializeField]
        private int scorePerSecond = 10;

        /// <summary>
        /// Spawn pacing: the interval runs from maxSpawnInterval down to minSpawnInterval as score
        /// rises, and spawn positions closer than minSpawnDistance to a cached recent one are
        /// retried up to maxSpawnAttempts times.
        /// </summary>
        [SerializeField] private float minSpawnInterval = 0.5f;
        [SerializeField] private float maxSpawnInterval = 1.5f;
        [SerializeField] private int minScoreForSpawnRate = 1000;
        [SerializeField] private int maxScoreForSpawnRate = 10000;
        [SerializeField] private float minSpawnDistance = 80f;
        [SerializeField] private int maxSpawnAttempts = 10;
        /// <summary>
        /// Length of each recent-position queue; the oldest entry is dropped once the count exceeds
        /// this.
        /// </summary>
        [SerializeField] private int maxCachedSpawnPositions = 20;

        /// <summary>
        /// Idle detection: movement below the threshold in a frame counts as still, and
        /// idleSpawnBias is the chance that a spawn is aimed near a ship that has been still for
        /// the required time.
        /// </summary>
        [SerializeField] private float playerIdleThreshold = 0.5f;
        [SerializeField] private float playerIdleTimeRequired = 2f;
        [Range(0f, 1f)] [SerializeField] private float idleSpawnBias = 0.6f;
        [SerializeField] private float idleSpawnMinDistance = 100f;
        [SerializeField] private float idleSpawnMaxDistance = 250f;
        /// <summary>
        /// Kept in step with unlockedProjectileTypes: the list holds weights for random picks, the
        /// set answers whether a type is already unlocked.
        /// </summary>
        private readonly List<UnlockableProjectileType> unlockedProjectiles = new();
        private readonly HashSet<SSProjectileType> unlockedProjectileTypes = new();

        // Spawn caching to prevent spam
        private readonly Queue<Vector3> recentEdgeSpawnPositions = new();
        /// <summary>
        /// Points from inner-area spawns are cached apart from edge points, so the two spawn kinds
        /// never block each other.
        /// </summary>
        private readonly Queue<Vector3> recentRandomSpawnPositions = new();
        /// <summary>
        /// Index of the edge chosen by the latest edge spawn, or -1 when no edge spawn has happened
        /// since reset.
        /// </summary>
        private int lastEdgeUsed = -1;

        /// <summary>
        /// Per-type tuning: speed ranges for score scaling, score per hit, and the mob size range
        /// used by SpawnMob.
        /// </summary>
        [SerializeField]
        private float straightProjectileMinSpeed = 100f;

        [SerializeField] private float straightProjectileMaxSpeed = 200f;
        [SerializeField] private int straightProjectileScore = 5;
        [SerializeField] private int straightProjectileMobMinSize = 20;
        [SerializeField] private int straightProjectileMobMaxSize = 30;

        [SerializeField] private float lineProjectileMinSpeed = 25f;
        [SerializeField] private float lineProjectileMaxSpeed = 75f;
        [SerializeField] private int lineBeamProjectileScore = 10;
        [SerializeField] private int lineBeamProjectileMobMinSize = 5;
        [SerializeField] private int lineBeamProjectileMobMaxSize = 10;

        [SerializeField]
        private float trackingProjectileMinSpeed = 100f;

        [SerializeField] private float trackingProjectileMaxSpeed = 200f;


        /// <summary>
        /// Second speed range passed to tracking projectiles, scaled by
        /// GetTrackingProjectileAttackSpeed.
        /// </summary>
        [SerializeField] private float trackingProjectileAttackMinSpeed = 200f;
        [SerializeField] private float trackingProjectileAttackMaxSpeed = 300f;
        [SerializeField] private int trackingProjectileScore = 7;
        [SerializeField] private int trackingProjectileMobMinSize = 15;
        [SerializeField] private int trackingProjectileMobMaxSize = 40;

        /// <summary>
        /// A sine spawn releases a burst of projectiles from one point, spaced by
        /// timeBetweenSineProjectile.
        /// </summary>
        [SerializeField] private int sineProjectileMinAmount = 3;
        [SerializeField] private int sineProjectileMaxAmount = 10;
        [SerializeField] private float timeBetweenSineProjectile = 0.2f;
        [SerializeField] private int sineProjectileScore = 2;
        [SerializeField] private int sineProjectileMobMinSize = 10;
        [SerializeField] private int sineProjectileMobMaxSize = 15;

        /// <summary>
        /// Count, time and speed range handed to each charging projectile in SetupProjectile.
        /// </summary>
        [SerializeField] private int chargingProjectiles = 8;
        [SerializeField] private float chargingProjectileTime = 3.0f;
        [SerializeField] private float chargingProjectileMinSpeed = 50f;
        [SerializeField] private float chargingProjectileMaxSpeed = 100f;
        [SerializeField] private int chargingProjectileScore = 2;
        [SerializeField] private int chargingProjectileMobMinSize = 8;
        [SerializeField] private int chargingProjectileMobMaxSize = 12;

        /// <summary>
        /// Mob timing: delay between mobs and gap between projectiles inside one mob.
        /// </summary>
        [SerializeField] private float minMobSpawnInterval = 30f;
        [SerializeField] private float maxMobSpawnInterval = 60f;
        [SerializeField] private float timeBetweenMobProjectiles = 0.1f;

        /// <summary>
        /// Score gain since the last ticket that earns the next ticket, plus the punch tween
        /// settings shared by the score and ticket labels.
        /// </summary>
        [SerializeField] private float pointsForTicket = 1500f;
        [SerializeField] private float scorePunchScale = 1.2f;
        [SerializeField] private float scorePunchDuration = 0.3f;
        [SerializeField] private UnityEngine.Color scoreGlowColor = UnityEngine.Color.white;

        [SerializeField] private RectTransform playAreaRect;

        [SerializeField] private GameObject gameUI;
        [SerializeField] private TMP_Text scoreLabel;
        [SerializeField] private TMP_Text ticketLabel;
        [SerializeField] private Image ticketImage;
        [SerializeField] private Transform projectilesRoot;

        /// <summary>
        /// Scripted waves played before random spawning, unless skipInitialLevels is set.
        /// </summary>
        [SerializeField] private List<WormHoleLevelMetadata> initialLevels;
        [SerializeField] private bool skipInitialLevels;
        [SerializeField] private List<UnlockableProjectileType> allProjectileTypes;

        /// <summary>
        /// lastScoreSinceTicket is the score at the last ticket grant or reset; scoreTimer holds
        /// the fraction of a second not yet turned into score.
        /// </summary>
        private int currentScore;
        private int currentTickets;
        private int lastScoreSinceTicket;
        private float scoreTimer;

        // Animation system for smooth score transitions
        private Sequence scoreAnimationSequence;
        private Sequence ticketAnimationSequence;
        private UnityEngine.Color scoreOriginalColor;
        private UnityEngine.Color ticketsOriginalColor;

        [SerializeField] private SpaceshipController spaceshipController;
        private RectTransform collisionSpaceshipRectTransform;

        /// <summary>
        /// Static, so every instance shares and overwrites the value set in Awake.
        /// </summary>
        private static Bounds playAreaBounds;

        // Variables for projectile setup
        private bool isSpawnerEnabled;
        /// <summary>
        /// Range in seconds of the random gap between enemies in a scripted wave.
        /// </summary>
        private float maxVariability = 0.2f;
        private float minVariability = 0.05f;

        private Vector3[] corners;

        /// <summary>
        /// Handles kept so DisableProjectileSpawning can stop each loop.
        /// </summary>
        private Coroutine spawnProjectilesCoroutine;
        private Coroutine spawnMobCoroutine;
        private Coroutine startGameCoroutine;

        // Player idle tracking
        private Vector3 lastPlayerPosition;
        private float playerIdleTimer;
        private bool isPlayerIdle;
        /// <summary>
        /// Static and public, so any code can read it; PauseTime flips it between 1 and 0.
        /// </summary>
        public static float ProjectileTimeScale = 1f;
        private bool isArcadeCabinetMode;

        public int SessionTickets => currentTickets;

        /// <summary>
        /// Reads the play area's world corners once and stores the label colors before any tween
        /// can change them, so later animations reset to the true originals.
        /// </summary>
        private void Awake()
        {
            corners = new Vector3[4];
            playAreaRect.GetWorldCorners(corners);
            var min = corners[0];
            var max = corners[2];
            playAreaBounds = new Bounds();
            playAreaBounds.SetMinMax(min, max);

            collisionSpaceshipRectTransform = spaceshipController.GetCollisionSpaceshipRectTransform();

            // Store original colors for animation resets
            scoreOriginalColor = scoreLabel.color;
            ticketsOriginalColor = ticketLabel.color;
        }

        /// <summary>
        /// Nothing is scored before EnableProjectileSpawning or after DisableProjectileSpawning;
        /// scripted initial levels do earn time score.
        /// </summary>
        private void Update()
        {
            if (!isSpawnerEnabled) return;

            // Update player idle state
            UpdatePlayerIdleState();

            // Whole seconds are moved out of scoreTimer and the fraction is kept: after a 2.3
            // second hitch, 2 seconds add 20 points with the default rate and 0.3 stays for the
            // next frame.
            scoreTimer += Time.deltaTime;

            if (scoreTimer >= 1f)
            {
                var secondsPassed = Mathf.FloorToInt(scoreTimer);
                currentScore += secondsPassed * scorePerSecond;
                scoreTimer -= secondsPassed;

                scoreLabel.text = $"{currentScore}";

                if (isArcadeCabinetMode)
                {
                    ticketLabel.text = $"{currentTickets}";
                }
            }
        }

        /// <summary>
        /// Compares the ship's position with the previous frame's; any frame that moves at least
        /// playerIdleThreshold resets the timer, so the ship must stay still without a break for
        /// playerIdleTimeRequired seconds.
        /// </summary>
        private void UpdatePlayerIdleState()
        {
            var currentPosition = collisionSpaceshipRectTransform.position;
            var distanceMoved = Vector3.Distance(currentPosition, lastPlayerPosition);

            if (distanceMoved < playerIdleThreshold)
            {
                playerIdleTimer += Time.deltaTime;
                isPlayerIdle = playerIdleTimer >= playerIdleTimeRequired;
            }
            else
            {
                playerIdleTimer = 0f;
                isPlayerIdle = false;
            }

            lastPlayerPosition = currentPosition;
        }

        /// <summary>
        /// With skipInitialLevels the score starts at 600 and lastScoreSinceTicket matches it, so
        /// ticket progress counts from the starting score. currentTickets is not cleared here; the
        /// label shows its present value.
        /// </summary>
        public void ResetGame()
        {
            currentScore = skipInitialLevels ? 600 : 0;
            lastScoreSinceTicket = currentScore;
            scoreTimer = 0f;
            scoreLabel.text = $"{currentScore}";

            gameUI.SetActive(true);
            unlockedProjectiles.Clear();
            unlockedProjectileTypes.Clear();
            recentEdgeSpawnPositions.Clear();
            recentRandomSpawnPositions.Clear();

            // Reset player idle tracking
            lastPlayerPosition = collisionSpaceshipRectTransform.position;
            playerIdleTimer = 0f;
            isPlayerIdle = false;
            lastEdgeUsed = -1;
            
            ticketLabel.text = $"{currentTickets}";
        }

        /// <summary>
        /// The game-over event carries the values read when the crash animation calls back, not
        /// when this method is called.
        /// </summary>
        public void SendGameOverMessage()
        {
            var spaceShip = GetSpaceShipController();
            spaceShip.PlayCrashAnimation(() =>
            {
                Event.MiniGames.DESlowSpaceEvent.Sender.SendGameOver(currentScore, currentTickets);
            });
        }

        /// <summary>
        /// Sets the flag first, so Update scores time at once, even while initial levels play.
        /// </summary>
        public void EnableProjectileSpawning()
        {
            isSpawnerEnabled = true;
            startGameCoroutine = StartCoroutine(PlayInitialLevelsAndStartSpawning());
        }

        public void DisableGameUI()
        {
            gameUI.SetActive(false);
        }

        /// <summary>
        /// Charging and Geometry add no score, Expansion uses the charging score, and any value
        /// without a case throws.
        /// </summary>
        public void AddToScore(SSProjectileType projectileType)
        {
            var score = projectileType switch
            {
                SSProjectileType.Straight => straightProjectileScore,
                SSProjectileType.Line => lineBeamProjectileScore,
                SSProjectileType.Sine => sineProjectileScore,
                SSProjectileType.Expansion => chargingProjectileScore,
                SSProjectileType.Charging => 0,
                SSProjectileType.Geometry => 0,
                SSProjectileType.Tracking => trackingProjectileScore,
                _ => throw new ArgumentOutOfRangeException(nameof(projectileType), projectileType, null)
            };

            currentScore += score;
            PlayScoreAnimation();

            // A ticket needs at least one ticket already held, which the grant after the initial
            // levels supplies in cabinet mode. Example: last ticket at 600, a hit taking the score
            // to 2100 adds one. Only this path checks for tickets; time score can build a surplus
            // that the next hit turns into a ticket.
            if (currentTickets >=1 && currentScore - lastScoreSinceTicket >= pointsForTicket)
            {
                AddTickets(1);
            }
        }

        /// <summary>
        /// Outside cabinet mode this returns before touching anything, so currentTickets stays 0
        /// and the ticket check in AddToScore never passes.
        /// </summary>
        public void AddTickets(int ticketsAdded)
        {
            if (!isArcadeCabinetMode) return;
            currentTickets += ticketsAdded;
            lastScoreSinceTicket = currentScore;
            PlayTicketAnimation();
        }

        /// <summary>
        /// Killing the running sequence and resetting scale and color first keeps rapid hits from
        /// stacking scale-ups or leaving the label tinted. Timeline with the default 0.3 s: scale
        /// up over 0.12 s, change the text at the peak, scale down over 0.18 s while the glow color
        /// runs for the first 0.09 s, then fade back over 0.09 s, about 0.39 s in all.
        /// </summary>
        private void PlayScoreAnimation()
        {
            scoreAnimationSequence?.Kill();
            scoreLabel.transform.localScale = Vector3.one;
            scoreLabel.color = scoreOriginalColor;
            scoreAnimationSequence = DOTween.Sequence();
            scoreAnimationSequence.Append(scoreLabel.transform
                .DOScale(scorePunchScale, scorePunchDuration * 0.4f)
                .SetEase(Ease.OutQuad));

            scoreAnimationSequence.AppendCallback(() => { scoreLabel.text = $"{currentScore}"; });
            scoreAnimationSequence.Append(scoreLabel.transform.DOScale(1f, scorePunchDuration * 0.6f)
                .SetEase(Ease.InOutQuad));

            // Join runs the glow in parallel with the scale-down appended just before it, not
            // after it.
            scoreAnimationSequence.Join(scoreLabel.DOColor(scoreGlowColor, scorePunchDuration * 0.3f)
                .SetEase(Ease.OutQuad));

            scoreAnimationSequence.Append(scoreLabel.DOColor(scoreOriginalColor, scorePunchDuration * 0.3f)
                .SetEase(Ease.InQuad));
        }

        /// <summary>
        /// Same timeline as the score animation, with the ticket icon scaled in parallel with the
        /// label and the count text swapped at the peak.
        /// </summary>
        private void PlayTicketAnimation()
        {
            ticketAnimationSequence?.Kill();
            ticketLabel.transform.localScale = Vector3.one;
            ticketLabel.color = scoreOriginalColor;
            ticketImage.transform.localScale = Vector3.one;
            ticketAnimationSequence = DOTween.Sequence();
            ticketAnimationSequence.Append(ticketLabel.transform
                .DOScale(scorePunchScale, scorePunchDuration * 0.4f)
                .SetEase(Ease.OutQuad));
            ticketAnimationSequence.Join(ticketImage.transform
                .DOScale(scorePunchScale, scorePunchDuration * 0.4f)
                .SetEase(Ease.OutQuad));

            ticketAnimationSequence.AppendCallback(() => { ticketLabel.text = $"{currentTickets}"; });

            ticketAnimationSequence.Append(ticketLabel.transform.DOScale(1f, scorePunchDuration * 0.6f)
                .SetEase(Ease.InOutQuad));
            ticketAnimationSequence.Join(ticketImage.transform.DOScale(1f, scorePunchDuration * 0.6f)
                .SetEase(Ease.InOutQuad));
            ticketAnimationSequence.Join(ticketLabel.DOColor(scoreGlowColor, scorePunchDuration * 0.3f)
                .SetEase(Ease.OutQuad));

            ticketAnimationSequence.Append(ticketLabel.DOColor(ticketsOriginalColor, scorePunchDuration * 0.3f)
                .SetEase(Ease.InQuad));
        }

        public SpaceshipController GetSpaceShipController()
        {
            return spaceshipController;
        }

        /// <summary>
        /// StopAllCoroutines also ends the separate mob and sine burst coroutines that have no
        /// stored handle. Pooled objects are returned before the remaining children of
        /// projectilesRoot are destroyed.
        /// </summary>
        public void DisableProjectileSpawning()
        {
            isSpawnerEnabled = false;
            if (startGameCoroutine != null)
            {
                StopCoroutine(startGameCoroutine);
                startGameCoroutine = null;
            }
            if (spawnProjectilesCoroutine != null)
            {
                StopCoroutine(spawnProjectilesCoroutine);
                spawnProjectilesCoroutine = null;
            }

            if (spawnMobCoroutine != null)
            {
                StopCoroutine(spawnMobCoroutine);
                spawnMobCoroutine = null;
            }

            StopAllCoroutines();

            SlowSpaceObjectPooler.Instance.ReturnAllToPool();

            foreach (Transform child in projectilesRoot)
            {
                Destroy(child.gameObject);
            }

            // Clear caches
            recentEdgeSpawnPositions.Clear();
            recentRandomSpawnPositions.Clear();
        }

        /// <summary>
        /// Ticket label and icon are shown only in cabinet mode.
        /// </summary>
        public void SetArcadeCabinetMode(bool cabinetMode)
        {
            this.isArcadeCabinetMode = cabinetMode;
            ticketLabel.gameObject.SetActive(isArcadeCabinetMode);
            ticketImage.gameObject.SetActive(isArcadeCabinetMode);
        }

        /// <summary>
        /// The first ticket is granted only after the scripted levels end, and normal spawning
        /// starts at the same moment.
        /// </summary>
        private IEnumerator PlayInitialLevelsAndStartSpawning()
        {
            if (!skipInitialLevels)
            {
                // Play initial levels first
                yield return PlayInitialLevels();
            }


            // Then start normal spawning
            AddTickets(1);
            spawnProjectilesCoroutine = StartCoroutine(SpawnProjectiles());
            spawnMobCoroutine = StartCoroutine(SpawnMobWaves());
        }

        /// <summary>
        /// Each wave spawns enemyCount projectiles with 0.05 to 0.2 s random gaps, then waits
        /// waveDuration after the last one, so a wave lasts the sum of its gaps plus its duration.
        /// </summary>
        private IEnumerator PlayInitialLevels()
        {
            foreach (var initialLevel in initialLevels)
            {
                foreach (var wave in initialLevel.waves)
                {
                    // Spawn all enemies in this wave
                    for (var i = 0; i < wave.enemyCount; i++)
                    {
                        SpawnSpecificProjectile(wave.projectileType);

                        // Use configured variability for timing between enemies
                        var timeBetweenEnemies = Random.Range(minVariability, maxVariability);
                        yield return new WaitForSeconds(timeBetweenEnemies);
                    }

                    // Wait for the wave duration before next wave
                    yield return new WaitForSeconds(wave.waveDuration);
                }
            }
        }

        /// <summary>
        /// Unlocks and the interval use the score from before the wait, so a type unlocked during
        /// the wait can be picked after it, but the wait length itself was set from the older
        /// score.
        /// </summary>
        private IEnumerator SpawnProjectiles()
        {
            while (true)
            {
                UpdateUnlockedProjectiles(currentScore);
                var spawnInterval = GetCurrentSpawnInterval(currentScore);
                yield return new WaitForSeconds(spawnInterval);
                SpawnRandomProjectile();
            }
        }

        /// <summary>
        /// Each mob runs in its own coroutine, so the next interval starts counting while a mob is
        /// still spawning. The first mob comes 30 to 60 s after this loop starts, with the
        /// defaults.
        /// </summary>
        private IEnumerator SpawnMobWaves()
        {
            while (true)
            {
                // Random interval for mobs (30-60 seconds)
                var mobSpawnInterval = Random.Range(minMobSpawnInterval, maxMobSpawnInterval);
                yield return new WaitForSeconds(mobSpawnInterval);

                StartCoroutine(SpawnMob());
            }
        }

        /// <summary>
        /// Gives up silently when nothing is unlocked yet.
        /// </summary>
        private IEnumerator SpawnMob()
        {
            if (unlockedProjectiles.Count == 0) yield break;

            // Select random projectile type for this mob
            var mobProjectileType = GetRandomWeightedProjectileType(unlockedProjectiles);

            var sizeMin = GetMinMobSizeForProjectile(mobProjectileType);
            var sizeMax = GetMaxMobSizeForProjectile(mobProjectileType);

            // The int overload of Random.Range excludes the maximum, so a straight mob with the
            // defaults has 20 to 29 projectiles.
            var mobSize = Random.Range(sizeMin, sizeMax);
            var waitBetweenSpawns = new WaitForSeconds(timeBetweenMobProjectiles);

            Debug.Log($"[WormHole]: Spawning Mob: {mobProjectileType}");
            // Spawn the mob wave with same projectile type
            for (var i = 0; i < mobSize; i++)
            {
                SpawnSpecificProjectile(mobProjectileType);
                yield return waitBetweenSpawns;
            }
        }

        /// <summary>
        /// Types without a case, such as Geometry, throw ArgumentOutOfRangeException; SpawnMob
        /// calls this for any unlocked type it picks.
        /// </summary>
        private int GetMaxMobSizeForProjectile(SSProjectileType mobProjectileType)
        {
            return mobProjectileType switch
            {
                SSProjectileType.Straight => straightProjectileMobMaxSize,
                SSProjectileType.Line => lineBeamProjectileMobMaxSize,
                SSProjectileType.Sine => sineProjectileMobMaxSize,
                SSProjectileType.Expansion or SSProjectileType.Charging => chargingProjectileMobMaxSize,
                SSProjectileType.Tracking => trackingProjectileMobMaxSize,
                _ => throw new ArgumentOutOfRangeException(nameof(mobProjectileType), mobProjectileType, null)
            };
        }

        private int GetMinMobSizeForProjectile(SSProjectileType mobProjectileType)
        {
            return mobProjectileType switch
            {
                SSProjectileType.Straight => straightProjectileMobMinSize,
                SSProjectileType.Line => lineBeamProjectileMobMinSize,
                SSProjectileType.Sine => sineProjectileMobMinSize,
                SSProjectileType.Expansion or SSProjectileType.Charging => chargingProjectileMobMinSize,
                SSProjectileType.Tracking => trackingProjectileMobMinSize,
                _ => throw new ArgumentOutOfRangeException(nameof(mobProjectileType), mobProjectileType, null)
            };
        }

        /// <summary>
        /// Progress is the score above minScoreForSpawnRate divided by maxScoreForSpawnRate, not by
        /// the gap between them. With the defaults, 600 points gives 0 and 1.5 s, 6000 gives 0.5
        /// and 1.0 s, and full progress, 0.5 s, comes at 11000 points.
        /// </summary>
        private float GetCurrentSpawnInterval(int score)
        {
            var progress = Mathf.Clamp01((float)(score - minScoreForSpawnRate) / maxScoreForSpawnRate);
            return Mathf.Lerp(maxSpawnInterval, minSpawnInterval, progress);
        }

        /// <summary>
        /// Uses the same progress as the spawn interval, but speed goes from the max value down to
        /// the min value as score rises: 200 at the start, 150 at 6000 points, 100 from 11000 on,
        /// with the defaults.
        /// </summary>
        private float GetSimpleProjectileSpeed(int score)
        {
            var progress = Mathf.Clamp01((float)(score - minScoreForSpawnRate) / maxScoreForSpawnRate);
            return Mathf.Lerp(straightProjectileMaxSpeed, straightProjectileMinSpeed, progress);
        }

        private float GetLineProjectileSpeed(int score)
        {
            var progress = Mathf.Clamp01((float)(score - minScoreForSpawnRate) / maxScoreForSpawnRate);
            return Mathf.Lerp(lineProjectileMaxSpeed, lineProjectileMinSpeed, progress);
        }

        private float GetExpansionProjectileSpeed(int score)
        {
            var progress = Mathf.Clamp01((float)(score - minScoreForSpawnRate) / maxScoreForSpawnRate);
            return Mathf.Lerp(chargingProjectileMaxSpeed, chargingProjectileMinSpeed, progress);
        }

        private float GetTrackingProjectileSpeed(int score)
        {
            var progress = Mathf.Clamp01((float)(score - minScoreForSpawnRate) / maxScoreForSpawnRate);
            return Mathf.Lerp(trackingProjectileMaxSpeed, trackingProjectileMinSpeed, progress);
        }

        /// <summary>
        /// Progress here starts at score zero: with the defaults, 5000 points gives 0.5 and an
        /// attack speed of 250.
        /// </summary>
        private float GetTrackingProjectileAttackSpeed(int score)
        {
            var progress = Mathf.Clamp01((float)score / maxScoreForSpawnRate);
            return Mathf.Lerp(trackingProjectileAttackMaxSpeed, trackingProjectileAttackMinSpeed, progress);
        }

        /// <summary>
        /// Adds each type once its threshold is met; the set stops duplicates across calls, and the
        /// list keeps the order of allProjectileTypes, which the weighted pick walks through.
        /// </summary>
        private void UpdateUnlockedProjectiles(int score)
        {
            foreach (var projectileType in allProjectileTypes.Where(projectileType =>
                         !unlockedProjectileTypes.Contains(projectileType.projectileType) &&
                         score >= projectileType.unlockScoreThreshold))
            {
                unlockedProjectileTypes.Add(projectileType.projectileType);
                unlockedProjectiles.Add(projectileType);
            }
        }


        /// <summary>
        /// Returns without spawning until the first type is unlocked.
        /// </summary>
        private void SpawnRandomProjectile()
        {
            if (unlockedProjectiles.Count == 0) return;
            var projectileTypeToSpawn = GetRandomWeightedProjectileType(unlockedProjectiles);
            SpawnSpecificProjectile(projectileTypeToSpawn);
        }

        /// <summary>
        /// Position source by type: straight and sine start on an edge, line and tracking at a
        /// corner, charging inside the area with a 50 unit margin, others on an edge. A null from
        /// the pool skips the spawn, and the position cache has already been updated by then.
        /// </summary>
        private void SpawnSpecificProjectile(SSProjectileType projectileType)
        {
            SpawnData spawnData;

            switch (projectileType)
            {
                case SSProjectileType.Straight:
                    spawnData = GetRandomEdgeSpawn();
                    break;
                case SSProjectileType.Sine:
                    spawnData = GetRandomEdgeSpawn();
                    break;
                case SSProjectileType.Line:
                    spawnData = GetRandomCornerSpawn();
                    break;
                case SSProjectileType.Charging:
                    spawnData = GetRandomPointInsidePlayArea(playAreaRect, 50f);
                    break;
                case SSProjectileType.Tracking:
                    spawnData = GetRandomCornerSpawn();
                    break;
                default:
                    spawnData = GetRandomEdgeSpawn();
                    break;
            }

            var newProjectile = SlowSpaceObjectPooler.Instance.GetFromPool(projectileType);
            if (!newProjectile) return;

            switch (projectileType)
            {
                case SSProjectileType.Straight:
                    var straightProj = newProjectile.GetComponent<StraightProjectile>();
                    straightProj.SetupProjectile(spawnData.direction, GetSimpleProjectileSpeed(currentScore), this,
                        collisionSpaceshipRectTransform);
                    newProjectile.transform.position = spawnData.position;
                    newProjectile.SetActive(true);
                    break;

                case SSProjectileType.Line:
                    var lineProj = newProjectile.GetComponent<LineBeamProjectile>();
                    newProjectile.transform.position = spawnData.position;
                    lineProj.SetupProjectile(spawnData.cornerIndex, spawnData.edgeStarts, spawnData.edgeEnds,
                        GetLineProjectileSpeed(currentScore), 2, GetPlayAreaDimensions(), this,
                        collisionSpaceshipRectTransform);
                    newProjectile.SetActive(true);
                    newProjectile.SetActive(true);
                    break;

                case SSProjectileType.Charging:
                    var chargeProj = newProjectile.GetComponent<ChargingProjectile>();
                    chargeProj.SetupProjectile(spawnData.position, chargingProjectileTime, chargingProjectiles,
                        GetExpansionProjectileSpeed(currentScore), this,
                        collisionSpaceshipRectTransform);
                    newProjectile.transform.position = spawnData.position;
                    newProjectile.SetActive(true);
                    break;

                case SSProjectileType.Tracking:
                    newProjectile.transform.position = spawnData.position;
                    var homingProj = newProjectile.GetComponent<TrackingProjectile>();
                    homingProj.SetupProjectile(spawnData.cornerIndex, spawnData.edgeStarts, spawnData.edgeEnds,
                        GetTrackingProjectileSpeed(currentScore), GetTrackingProjectileAttackSpeed(currentScore), this,
                        collisionSpaceshipRectTransform);
                    newProjectile.SetActive(true);
                    break;

                // Sine setup is done by the burst coroutine, which reads the anchored position
                // just set here.
                case SSProjectileType.Sine:
                    newProjectile.transform.position = spawnData.position;
                    StartCoroutine(SpawnSineProjectiles(newProjectile, spawnData));
                    break;
            }
        }

        /// <summary>
        /// The first projectile is the one already taken from the pool; followers are drawn one per
        /// gap, all from the same point and direction. Random.Range with ints excludes the maximum
        /// and the loop starts at 1, so the default burst totals 3 to 9 projectiles. Speed is
        /// recomputed from the current score for each one, and the burst stops early if the pool
        /// returns null.
        /// </summary>
        private IEnumerator SpawnSineProjectiles(GameObject newProjectile, SpawnData spawnData)
        {
            var newProjectileToPlay = newProjectile;
            var rect = newProjectileToPlay.GetComponent<RectTransform>();
            var spawnDataDir = spawnData.direction;
            var sineProj = newProjectileToPlay.GetComponent<SineProjectile>();
            sineProj.SetupProjectile(rect.anchoredPosition, spawnDataDir, GetSimpleProjectileSpeed(currentScore), this,
                collisionSpaceshipRectTransform);
            newProjectileToPlay.SetActive(true);

            var timeToWaitBetweenSpawns = new WaitForSeconds(timeBetweenSineProjectile);
            yield return timeToWaitBetweenSpawns;

            var amountToSpawn = Random.Range(sineProjectileMinAmount, sineProjectileMaxAmount);
            for (var i = 1; i < amountToSpawn; i++)
            {
                newProjectile = SlowSpaceObjectPooler.Instance.GetFromPool(SSProjectileType.Sine);
                if (!newProjectile) yield break;

                var position = spawnData.position;
                newProjectile.transform.position = position;

                var rectTransform = newProjectile.GetComponent<RectTransform>();
                sineProj = newProjectile.GetComponent<SineProjectile>();
                sineProj.SetupProjectile(rectTransform.anchoredPosition, spawnDataDir,
                    GetSimpleProjectileSpeed(currentScore), this,
                    collisionSpaceshipRectTransform, false);
                newProjectile.SetActive(true);

                yield return timeToWaitBetweenSpawns;
            }
        }

        /// <summary>
        /// Cumulative weight walk: weights 1 and 3 give a total of 4, and a draw of 2.5 passes the
        /// first entry at 1 and matches the second at 4. The trailing Last covers a draw the loop
        /// misses, and throws on an empty list, so callers check Count first.
        /// </summary>
        private SSProjectileType GetRandomWeightedProjectileType(List<UnlockableProjectileType> unlockedTypes)
        {
            var totalWeight = unlockedTypes.Sum(p => p.weight);
            var randomValue = Random.Range(0f, totalWeight);
            var currentWeight = 0f;

            foreach (var projectile in unlockedTypes)
            {
                currentWeight += projectile.weight;
                if (randomValue <= currentWeight)
                    return projectile.projectileType;
            }

            return unlockedTypes.Last().projectileType;
        }

        /// <summary>
        /// Unity returns corners as bottom-left, top-left, top-right, bottom-right. The edges form
        /// a loop in the play area's local space: bottom left to right, right side up, top right to
        /// left, left side down. The position is the world corner at cornerSelection, and
        /// cornerIndex keeps that corner index for the projectile to match against the edge arrays.
        /// </summary>
        private SpawnData GetRandomCornerSpawn()
        {
            var worldCorners = new Vector3[4];
            playAreaRect.GetWorldCorners(worldCorners);

            var localCorners = new Vector2[4];
            for (var i = 0; i < 4; i++)
            {
                localCorners[i] = playAreaRect.InverseTransformPoint(worldCorners[i]);
            }

            var edges = new Vector2[4];
            var edgeEnds = new Vector2[4];

            edges[0] = localCorners[0];
            edgeEnds[0] = localCorners[3];
            edges[1] = localCorners[3];
            edgeEnds[1] = localCorners[2];
            edges[2] = localCorners[2];
            edgeEnds[2] = localCorners[1];
            edges[3] = localCorners[1];
            edgeEnds[3] = localCorners[0];

            var cornerSelection = Random.Range(0, 4);

            return new SpawnData
            {
                position = worldCorners[cornerSelection],
                direction = Vector2.zero,
                cornerIndex = cornerSelection,
                edgeStarts = edges,
                edgeEnds = edgeEnds
            };
        }

        /// <summary>
        /// Picks a corner and the direction along the edge leaving it: bottom-left up, bottom-right
        /// left, top-right down, top-left right.
        /// </summary>
        private SpawnData GetRandomLineSpawn()
        {
            var playAreaCorners = new Vector3[4];
            playAreaRect.GetWorldCorners(playAreaCorners);

            var spawnSelection = Random.Range(0, 4);
            var spawnData = new SpawnData();

            switch (spawnSelection)
            {
                case 0:
                    spawnData.position = playAreaCorners[0];
                    spawnData.direction = Vector2.up;
                    break;
                case 1:
                    spawnData.position = playAreaCorners[3];
                    spawnData.direction = Vector2.left;
                    break;
                case 2:
                    spawnData.position = playAreaCorners[2];
                    spawnData.direction = Vector2.down;
                    break;
                case 3:
                    spawnData.position = playAreaCorners[1];
                    spawnData.direction = Vector2.right;
                    break;
            }

            return spawnData;
        }

        /// <summary>
        /// Edges 0 and 1 are the top and bottom, 2 and 3 the left and right, and direction points
        /// into the area. The edge is fixed before the retry loop, so retries only move the point
        /// along it, and after maxSpawnAttempts failures the last candidate is used and cached
        /// anyway. A positive edgePosition fixes t; zero or the -1 default draws one.
        /// </summary>
        private SpawnData GetRandomEdgeSpawn(float margin = 0f, float edgePosition = -1f)
        {
            var playAreaCorners = new Vector3[4];
            playAreaRect.GetWorldCorners(playAreaCorners);

            // Ensure we don't use the same edge consecutively for better diversity
            var spawnSelection = GetDiverseEdge();
            // Stored before GetEdgeSpawnT runs, because that method reads lastEdgeUsed to choose
            // the player's horizontal or vertical progress.
            lastEdgeUsed = spawnSelection;

            var spawnData = new SpawnData();
            var attempts = 0;

            while (attempts < maxSpawnAttempts)
            {
                var t = edgePosition > 0 ? edgePosition : GetEdgeSpawnT();

                switch (spawnSelection)
                {
                    case 0:
                        spawnData.position = Vector3.Lerp(playAreaCorners[1], playAreaCorners[2], t);
                        spawnData.direction = Vector2.down;
                        break;
                    case 1:
                        spawnData.position = Vector3.Lerp(playAreaCorners[0], playAreaCorners[3], t);
                        spawnData.direction = Vector2.up;
                        break;
                    case 2:
                        spawnData.position = Vector3.Lerp(playAreaCorners[0], playAreaCorners[1], t);
                        spawnData.direction = Vector2.right;
                        break;
                    case 3:
                        spawnData.position = Vector3.Lerp(playAreaCorners[3], playAreaCorners[2], t);
                        spawnData.direction = Vector2.left;
                        break;
                }

                // Check if this position is too close to recent spawns
                if (IsEdgeSpawnPositionValid(spawnData.position))
                {
                    CacheEdgeSpawnPosition(spawnData.position);
                    return spawnData;
                }

                attempts++;
            }

            // If we couldn't find a valid position, use the last generated one anyway
            CacheEdgeSpawnPosition(spawnData.position);
            return spawnData;
        }

        /// <summary>
        /// Draws from the three other edges evenly: with last edge 2, a draw of 0, 1 or 2 maps to
        /// 0, 1 or 3.
        /// </summary>
        private int GetDiverseEdge()
        {
            if (lastEdgeUsed < 0) return Random.Range(0, 4);
            const int totalEdgeCount = 4;
            var diverseSelection = Random.Range(0, totalEdgeCount - 1);
            if (diverseSelection >= lastEdgeUsed)
                diverseSelection++;

            return diverseSelection;
        }

        /// <summary>
        /// When the ship is idle, idleSpawnBias of the time t follows the ship's progress along the
        /// current edge's axis, plus up to 0.2 either way. Example: ship 30% across, spawning on
        /// the top edge, gives t between 0.1 and 0.5.
        /// </summary>
        private float GetEdgeSpawnT()
        {
            if (isPlayerIdle && Random.value <= idleSpawnBias)
            {
                float playerT;
                var around = Random.Range(-0.2f, 0.2f);
                var playerPosition = collisionSpaceshipRectTransform.position;
                var playAreaCorners = new Vector3[4];
                playAreaRect.GetWorldCorners(playAreaCorners);

                var min = playAreaCorners[0];
                var max = playAreaCorners[2];

                var horizontalProgress = Mathf.InverseLerp(min.x, max.x, playerPosition.x);
                var verticalProgress = Mathf.InverseLerp(min.y, max.y, playerPosition.y);
                const int horizontalIndex = 1;
                // Indices 0 and 1 are the horizontal edges in GetRandomEdgeSpawn, so they use
                // horizontal progress.
                playerT = lastEdgeUsed <= horizontalIndex ? horizontalProgress : verticalProgress;
                return Mathf.Clamp01(playerT + around);
            }

            return Random.value;
        }

        /// <summary>
        /// A point passes only if it is at least minSpawnDistance from every cached edge point; an
        /// empty queue passes anything.
        /// </summary>
        private bool IsEdgeSpawnPositionValid(Vector3 position)
        {
            return recentEdgeSpawnPositions.All(cachedPosition => !(Vector3.Distance(position, cachedPosition) <
                                                                    minSpawnDistance));
        }

        /// <summary>
        /// FIFO cap: the oldest point leaves once the count exceeds maxCachedSpawnPositions.
        /// </summary>
        private void CacheEdgeSpawnPosition(Vector3 position)
        {
            recentEdgeSpawnPositions.Enqueue(position);
            if (recentEdgeSpawnPositions.Count > maxCachedSpawnPositions)
            {
                recentEdgeSpawnPositions.Dequeue();
            }
        }

        private void CacheRandomSpawnPosition(Vector3 position)
        {
            recentRandomSpawnPositions.Enqueue(position);
            if (recentRandomSpawnPositions.Count > maxCachedSpawnPositions)
            {
                recentRandomSpawnPositions.Dequeue();
            }
        }

        private bool IsRandomSpawnPositionValid(Vector3 position)
        {
            return recentRandomSpawnPositions.All(cachedPosition => !(Vector3.Distance(position, cachedPosition) <
                                                                      minSpawnDistance));
        }

        /// <summary>
        /// Works in the play area's local space, shrinking each side by margin, and converts back
        /// to world space before the distance check. After maxSpawnAttempts failures the fallback
        /// draws a plain random point, with no idle bias and no distance check, and still caches
        /// it.
        /// </summary>
        private SpawnData GetRandomPointInsidePlayArea(RectTransform playArea, float margin = 0f)
        {
            var worldCorners = new Vector3[4];
            playArea.GetWorldCorners(worldCorners);

            var worldBottomLeft = worldCorners[0];
            var worldTopRight = worldCorners[2];

            var localBottomLeft = playArea.InverseTransformPoint(worldBottomLeft);
            var localTopRight = playArea.InverseTransformPoint(worldTopRight);

            var minX = localBottomLeft.x + margin;
            var maxX = localTopRight.x - margin;
            var minY = localBottomLeft.y + margin;
            var maxY = localTopRight.y - margin;

            var spawnData = new SpawnData();
            var attempts = 0;

            while (attempts < maxSpawnAttempts)
            {
                Vector3 spawnLocalPoint;

                // Apply idle bias
                if (isPlayerIdle && Random.value < idleSpawnBias)
                {
                    spawnLocalPoint = GetIdleBiasedSpawnPosition(playArea, minX, maxX, minY, maxY);
                }
                else
                {
                    var spawnX = Random.Range(minX, maxX);
                    var spawnY = Random.Range(minY, maxY);
                    spawnLocalPoint = new Vector3(spawnX, spawnY, 0f);
                }

                var randomPoint = playArea.TransformPoint(spawnLocalPoint);

                if (IsRandomSpawnPositionValid(randomPoint))
                {
                    spawnData.position = randomPoint;
                    spawnData.direction = Vector2.zero;
                    CacheRandomSpawnPosition(randomPoint);
                    return spawnData;
                }

                attempts++;
            }

            // If we couldn't find a valid position, use a fresh random one anyway
            var fallbackX = Random.Range(minX, maxX);
            var fallbackY = Random.Range(minY, maxY);
            var fallbackLocalPoint = new Vector3(fallbackX, fallbackY, 0f);
            var fallbackPoint = playArea.TransformPoint(fallbackLocalPoint);
            spawnData.position = fallbackPoint;
            spawnData.direction = Vector2.zero;
            CacheRandomSpawnPosition(fallbackPoint);
            return spawnData;
        }

        /// <summary>
        /// Picks a point 100 to 250 local units from the ship in a random direction, then clamps it
        /// into the margin box, so near a wall the result can end up closer to the ship than
        /// idleSpawnMinDistance.
        /// </summary>
        private Vector3 GetIdleBiasedSpawnPosition(RectTransform playArea, float xMin, float xMax, float yMin,
            float yMax)
        {
            var playerPosition = playArea.InverseTransformPoint(collisionSpaceshipRectTransform.position);
            var angle = Random.Range(0f, 360f) * Mathf.Deg2Rad;
            var distance = Random.Range(idleSpawnMinDistance, idleSpawnMaxDistance);

            var xOffset = Mathf.Cos(angle) * distance;
            var yOffset = Mathf.Sin(angle) * distance;

            var spawnX = Mathf.Clamp(playerPosition.x + xOffset, xMin, xMax);
            var spawnY = Mathf.Clamp(playerPosition.y + yOffset, yMin, yMax);

            return new Vector3(spawnX, spawnY, 0f);
        }

        /// <summary>
        /// Toggle: a scale of about 1 becomes 0, any other value becomes 1.
        /// </summary>
        private void PauseTime()
        {
            if (Mathf.Approximately(ProjectileTimeScale, 1f))
            {
                ProjectileTimeScale = 0;
                return;
            }

            ProjectileTimeScale = 1f;
        }

        /// <summary>
        /// Get the width and height of the play area
        /// </summary>
        /// <returns></returns>
        public Vector2 GetPlayAreaDimensions()
        {
            return playAreaRect.rect.size;
        }

        /// <summary>
        /// Check if a projectile (RectTransform) is partially inside the play area.
        /// </summary>
        /// <param name="projectileRectTransform"></param>
        /// <param name="tolerance">Extra tolerance to consider the projectile inside the play area.</param>
        /// <returns></returns>
        public bool IsProjectilePartiallyInsidePlayArea(RectTransform projectileRectTransform, float tolerance = 100f)
        {
            var projectileCorners = new Vector3[4];
            var playAreaCorners = new Vector3[4];

            projectileRectTransform.GetWorldCorners(projectileCorners);
            playAreaRect.GetWorldCorners(playAreaCorners);

            var projMin = projectileCorners[0];
            var projMax = projectileCorners[2];

            var playMin = playAreaCorners[0];
            var playMax = playAreaCorners[2];

            return projMax.x >= playMin.x - tolerance &&
                   projMin.x <= playMax.x + tolerance &&
                   projMax.y >= playMin.y - tolerance &&
                   projMin.y <= playMax.y + tolerance;
        }

        /// <summary>
        /// Uses world corners, so rotation is included. Only corner containment is tested in each
        /// direction, so two rectangles that cross with no corner inside the other report no
        /// overlap.
        /// </summary>
        public static bool RectTransformOverlapsRotated(RectTransform a, RectTransform b)
        {
            var aPoly = new Vector3[4];
            var bPoly = new Vector3[4];


            a.GetWorldCorners(aPoly);
            b.GetWorldCorners(bPoly);

            return IsRectanglesOverlapping(aPoly, bPoly);
        }

        private static bool IsRectanglesOverlapping(Vector3[] rect1, Vector3[] rect2)
        {
            for (var i = 0; i < 4; i++)
            {
                if (IsPointInRectangle(rect1[i], rect2)) return true;
                if (IsPointInRectangle(rect2[i], rect1)) return true;
            }

            return false;
        }

        /// <summary>
        /// Projects the point onto edge AB (left side) and edge BC (top side) from the first three
        /// corners; the point is inside when both dot products lie between 0 and the squared edge
        /// length. Z is dropped by the Vector2 casts.
        /// </summary>
        private static bool IsPointInRectangle(Vector3 point, Vector3[] rect)
        {
            var p = (Vector2)point;
            var a = (Vector2)rect[0];
            var b = (Vector2)rect[1];
            var c = (Vector2)rect[2];

            var ab = b - a;
            var ap = p - a;
            var bc = c - b;
            var bp = p - b;

            var dotAB_AP = Vector2.Dot(ap, ab);
            var dotBC_BP = Vector2.Dot(bp, bc);

            return dotAB_AP >= 0 && dotAB_AP <= ab.sqrMagnitude &&
                   dotBC_BP >= 0 && dotBC_BP <= bc.sqrMagnitude;
        }

        /// <summary>
        /// Treats world corners 0 and 2 as the min and max of each rectangle, which holds for
        /// unrotated rectangles. Touching edges count as overlap because the tests use inclusive
        /// comparisons.
        /// </summary>
        public static bool RectTransformOverlaps(RectTransform a, RectTransform b)
        {
            var aWorldCorners = new Vector3[4];
            var bWorldCorners = new Vector3[4];


            a.GetWorldCorners(aWorldCorners);
            b.GetWorldCorners(bWorldCorners);

            var aMin = aWorldCorners[0];
            var aMax = aWorldCorners[2];

            var bMin = bWorldCorners[0];
            var bMax = bWorldCorners[2];

            var overlapsX = aMax.x >= bMin.x && aMin.x <= bMax.x;
            var overlapsY = aMax.y >= bMin.y && aMin.y <= bMax.y;

            return overlapsX && overlapsY;
        }

        /// <summary>
        /// Direction is zero for corner and inner spawns; edge arrays and cornerIndex are filled
        /// only by GetRandomCornerSpawn.
        /// </summary>
        private struct SpawnData
        {
            public Vector3 position;
            public Vector2 direction;
            public int cornerIndex;
            public Vector2[] edgeStarts;
            public Vector2[] edgeEnds;
        }
    }
}
