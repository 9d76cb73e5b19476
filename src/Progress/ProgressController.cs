/*
 * Drives puzzle progression for the desktop scene. It keeps in-memory lists of started and paused
 * puzzles, plus those paused during the current evaluation, and mirrors the started and paused
 * sets into SaveDataManager. InitializeProgressSystem rebuilds the lists from saved data for the
 * current user. EvaluateCurrentProgress then runs four phases in order (complete, start, pause,
 * resume), each asking the puzzles' own async condition checks in parallel. OS, mall, tower and
 * tower-room events, plus bootstrap completion, trigger re-evaluation. Completing a step puzzle
 * can cascade through started puzzles that share its parent ID, and ResolvePuzzlePath orders a
 * puzzle's prerequisites from its completed-puzzle start conditions.
 */
using Cysharp.Threading.Tasks;
using Event;
using Event.Progress;
using Event.Tower;
using Event.NextRooms;
using OS;
using Progress.Puzzles;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UnityEngine;

namespace Progress
{
	public class ProgressController : SceneBootstrappable, IDESubscriber<DEOSEvent>, IDESubscriber<DEMallEvent>, IDESubscriber<DETowerRoomEvent>, IDESubscriber<DETowerEvent>
	{
		/// <summary>
		/// Set true just before the LogOff evaluation and false after it, and
		/// InitializeProgressSystem resets it as well.
		/// </summary>
		public bool IsLoggingOff { get; private set; }

		/// <summary>
		/// Every puzzle the controller knows, for all users; GetPuzzle and the restore of started
		/// puzzles look up by puzzleId here.
		/// </summary>
		[SerializeField] private List<DEPuzzle> allPuzzles;
		/// <summary>
		/// Filled by InitializeProgressSystem with the puzzles whose User list contains the current
		/// user. Only these can be newly started, and only saved paused IDs matching them are
		/// restored.
		/// </summary>
		[SerializeField] private List<DEPuzzle> currentSessionPuzzles;

		private static ProgressController instance;
		/// <summary>
		/// Puzzle whose completion is in progress. The complete phase skips it, so an evaluation
		/// triggered by another event while puzzle.CompletePuzzle is awaited does not begin
		/// completing it again.
		/// </summary>
		private DEPuzzle completingPuzzle;
		/// <summary>
		/// Loaded from the saved hint ID, then updated when a puzzle starts or when an opened file
		/// maps to a started puzzle.
		/// </summary>
		private DEPuzzleId currentPuzzleId;
		/// <summary>
		/// Cancels when this object is destroyed. Evaluation checks it up front, and every awaited
		/// step is attached to it, so pending awaits end with OperationCanceledException after
		/// destruction.
		/// </summary>
		private CancellationToken progressToken;

		public override DESceneType[] GetTargetScenes() => new[] { DESceneType.Desktop };

		/// <summary>
		/// Only loads state here; the first evaluation happens in OnDesktopInitialized when
		/// bootstrap completes.
		/// </summary>
		public override async UniTask Initialize()
		{
			// Give a frame for puzzles to initialize
			await UniTask.Yield();
			await InitializeProgressSystem();
		}

		public static ProgressController Instance
		{
			get
			{
				if (instance) return instance;
				instance = FindObjectOfType<ProgressController>();
				return instance;
			}
		}

		private void Awake()
		{
			progressToken = this.GetCancellationTokenOnDestroy();

			if (instance && instance != this)
			{
				Destroy(gameObject);
			}
			else
			{
				instance = this;
			}

			// The path-to-puzzle mapping has to exist before any FileOpened event is handled.
			FilePathToPuzzleIdMapper.SetupMapper();

			SceneBootstrapper.OnBootstrapComplete += OnDesktopInitialized;
		}

		private void Start()
		{
			DEOSObserver.Instance.AddSubscriber(this);
			DETowerRoomObserver.Instance.AddSubscriber(this);
		}

		/// <summary>
		/// Iterates a copy, so startedPuzzles can change inside a puzzle's Update without breaking
		/// the loop. Puzzles not belonging to the current user are skipped.
		/// </summary>
		private void Update()
		{
			foreach (var puzzle in startedPuzzles.ToList())
			{
				if (puzzle.User.Contains(SaveDataManager.Instance.GetCurrentUser())) puzzle.Update();
			}
		}

		private void OnDestroy()
		{
			DEOSObserver.Instance.DeleteSubscriber(this);
			DETowerRoomObserver.Instance.DeleteSubscriber(this);

			// Only started puzzles get this teardown; paused ones are held in a separate list.
			foreach (var puzzle in startedPuzzles)
			{
				puzzle.OnDestroy();
			}

			instance = null;

			SceneBootstrapper.OnBootstrapComplete -= OnDesktopInitialized;
		}

		/// <summary>
		/// Declared async void, so cancellation after destruction is caught and logged here instead
		/// of escaping.
		/// </summary>
		private async void OnDesktopInitialized()
		{
			try
			{
				await EvaluateCurrentProgress();

			}
			catch (OperationCanceledException)
			{
				Debug.LogWarning($"ProgressController - Canceled ongoing {nameof(OnDesktopInitialized)}");
			}
		}

		public async void ReceiveMessage(DETowerRoomEvent deEvent)
		{
			try
			{
				await EvaluateCurrentProgress();
			}
			catch (OperationCanceledException)
			{
				Debug.LogWarning($"ProgressController - Canceled ongoing {nameof(ReceiveMessage)}-{nameof(DETowerRoomEvent)}");
			}
		}

		public async void ReceiveMessage(DEMallEvent deEvent)
		{
			try
			{
                await EvaluateCurrentProgress();
            }
			catch (OperationCanceledException)
			{
				Debug.LogWarning($"ProgressController - Canceled ongoing {nameof(ReceiveMessage)}-{nameof(DEMallEvent)}");
			}
        }

		/// <summary>
		/// Only DestinationButton events evaluate; any other type throws
		/// ArgumentOutOfRangeException, which the cancellation handler does not catch.
		/// </summary>
		public async void ReceiveMessage(DETowerEvent deTowerEvent)
		{
			try
			{
				switch (deTowerEvent.Type)
				{
					case TowerEventType.DestinationButton:
						await EvaluateCurrentProgress();
						break;
					default:
						throw new ArgumentOutOfRangeException();
				}
			}
			catch (OperationCanceledException)
			{
				Debug.LogWarning($"ProgressController - Canceled ongoing {nameof(ReceiveMessage)}-{nameof(DETowerEvent)}");
			}
		}

		/// <summary>
		/// Most handled types just re-evaluate. FileOpened also updates the hint puzzle, LogOff
		/// raises IsLoggingOff around its evaluation, and FileClosed and unlisted types do nothing.
		/// </summary>
		public async void ReceiveMessage(DEOSEvent osEvent)
		{
			try
			{
				switch (osEvent.OSEventType)
				{
					case DEOSEventType.ProgramInstalled:
					{
						await EvaluateCurrentProgress();
						break;
					}

					case DEOSEventType.ProgressEval:
					{
						await EvaluateCurrentProgress();
						break;
					}

					case DEOSEventType.FileOpened:
					{
						// Evaluation runs first, so a puzzle started by this file open is already
						// in startedPuzzles when the file is matched below.
						await EvaluateCurrentProgress();

						if (osEvent.FileData == null)
						{
							Debug.LogWarning("ProgressController - Received FileOpened event with no file data");
							break;
						}

						var puzzlesTied = FilePathToPuzzleIdMapper
							.TryGetPuzzleId(osEvent.FileData.file.GetFilepath());

						// Keeps only IDs of puzzles currently started; for example, if the mapper
						// yields [A, B] and only A is started, the result is [A].
						var validPuzzlesTied = puzzlesTied.Where(id =>
							startedPuzzles.Any(puzzle => puzzle.puzzleId == id))
							.ToList();

						if (validPuzzlesTied.Count > 0)
						{
							// The last match in the mapper's order wins; for example, with [A, C]
							// both started, C becomes the current puzzle and saved hint.
							var highestPriorityPuzzle = validPuzzlesTied.Last();
							currentPuzzleId = highestPriorityPuzzle;
							SaveDataManager.Instance.SetCurrentPuzzleHintID(highestPriorityPuzzle);
						}

						break;
					}
					case DEOSEventType.FileClosed:
					{
						// For now, nothing happened here
						break;
					}

					case DEOSEventType.CorrectPasswordSubmitted:
					{
						await EvaluateCurrentProgress();
						break;
					}

					case DEOSEventType.LogIn:
					{
						await EvaluateCurrentProgress();
						break;
					}

					case DEOSEventType.LogOff:
					{
						IsLoggingOff = true;
						await EvaluateCurrentProgress();
						IsLoggingOff = false;
						break;
					}

					case DEOSEventType.WebsiteVisited:
					{
						await EvaluateCurrentProgress();
						break;
					}

					case DEOSEventType.ScreenSaverActivated:
					{
						await EvaluateCurrentProgress();
						break;
					}
				}
			}
			catch (OperationCanceledException)
			{
				Debug.LogWarning($"ProgressController - Canceled ongoing {nameof(ReceiveMessage)}-{nameof(DEOSEvent)}");
			}
		}

		/// <summary>
		/// Tears down started puzzles and empties all three lists, leaving save data and
		/// currentPuzzleId untouched, so InitializeProgressSystem can rebuild from save.
		/// </summary>
		public void ClearProgressInMemory()
		{
			foreach (var puzzle in startedPuzzles)
			{
                puzzle.OnDestroy();
			}

            startedPuzzles.Clear();
            pausedPuzzles.Clear();
            pausedPuzzlesDuringCurrentEvaluation.Clear();
        }

		/// <summary>
		/// AddRange appends without clearing, so calling this while the lists still hold puzzles
		/// would duplicate entries; ClearProgressInMemory empties them.
		/// </summary>
		public UniTask InitializeProgressSystem()
		{
			currentSessionPuzzles = allPuzzles
				.Where(puzzle => puzzle.User.Contains(SaveDataManager.Instance.GetCurrentUser()))
				.ToList();
            IsLoggingOff = false;

			// Started puzzles are restored for every user, in allPuzzles order. Join yields one
			// entry per matching saved ID, so a duplicated saved ID duplicates the puzzle.
			var startedUnclearedPuzzles = allPuzzles
				.Join(
					SaveDataManager.Instance.GetStartedPuzzles(),
					puzzle => puzzle.puzzleId,
					savedPuzzle => savedPuzzle,
					(puzzle, _) => puzzle);
			startedPuzzles.AddRange(startedUnclearedPuzzles);

			// Paused puzzles are restored only from the current user's session puzzles.
			var currentSessionStartedPuzzles = currentSessionPuzzles
				.Join(
					SaveDataManager.Instance.GetPausedPuzzles(),
					puzzle => puzzle.puzzleId,
					savedPuzzle => savedPuzzle,
					(puzzle, _) => puzzle);
			pausedPuzzles.AddRange(currentSessionStartedPuzzles);

			currentPuzzleId = SaveDataManager.Instance.GetCurrentPuzzleHintID();

			// Only started puzzles of the current user are initialized; the rest stay listed but
			// are skipped by Update.
			var puzzlesToInitialize = startedPuzzles.Intersect(currentSessionPuzzles);
			foreach (var puzzle in puzzlesToInitialize)
			{
				puzzle.InitializePuzzle();
			}

			return UniTask.CompletedTask;
		}

		/// <summary>
		/// Phases run in fixed order, and each takes its candidates after the previous phase
		/// finishes. For example, a puzzle completed in the first phase is no longer started when
		/// pause candidates are taken.
		/// </summary>
		private async UniTask EvaluateCurrentProgress()
		{
			if (progressToken.IsCancellationRequested) return;
			
			var startedSnapshot = startedPuzzles.ToList();


			// COMPLETE
			var completeResults = await UniTask.WhenAll(startedSnapshot.Select(p => p.EvaluateCompleteConditions()))
				.AttachExternalCancellation(progressToken);

			// Zip pairs puzzles with results by position, which relies on WhenAll returning
			// results in input order; already cleared puzzles are dropped.
			var puzzlesToComplete = startedSnapshot
				.Zip(completeResults, (puzzle, result) => new { puzzle, result })
				.Where(x => x.result && !SaveDataManager.Instance.IsPuzzleCleared(x.puzzle.puzzleId))
				.Select(x => x.puzzle)
				.ToList();

			// Completions run one at a time, and because Where is lazy, each puzzle is compared
			// with completingPuzzle just before it is completed.
			foreach (var puzzle in puzzlesToComplete.Where(puzzle => puzzle != completingPuzzle))
			{
				completingPuzzle = puzzle;
				await CompletePuzzle(puzzle).AttachExternalCancellation(progressToken);
			}




			// START
			var startCandidates = currentSessionPuzzles
				.Where(puzzle => !startedPuzzles.Contains(puzzle) && !pausedPuzzles.Contains(puzzle)
				                 && !SaveDataManager.Instance.IsPuzzleCleared(puzzle.puzzleId))
				.ToList();

			// Candidates are session puzzles that are not started, not paused and not cleared, and
			// their start conditions are checked in parallel.
			var startResults = await UniTask.WhenAll(startCandidates.Select(p => p.EvaluateStartConditions()))
				.AttachExternalCancellation(progressToken);

			var puzzlesToStart = startCandidates
				.Zip(startResults, (puzzle, result) => new { puzzle, result })
				.Where(x => x.result)
				.Select(x => x.puzzle)
				.ToList();

			// Each start overwrites currentPuzzleId and the saved hint, so when several puzzles
			// start, the last in currentSessionPuzzles order becomes the hint.
			foreach (var puzzle in puzzlesToStart)
			{
                if(puzzle.puzzleId == DEPuzzleId.PXTempleIntro)
                {
                    Debug.Log("starting temple intro");
                }
                currentPuzzleId = puzzle.puzzleId;
				SaveDataManager.Instance.SetCurrentPuzzleHintID(puzzle.puzzleId);
				await StartPuzzle(puzzle).AttachExternalCancellation(progressToken);
			}




			// PAUSE
			pausedPuzzlesDuringCurrentEvaluation.Clear();
			// Taken after the start phase, so a puzzle started in this pass can also be paused in
			// it.
			var pauseCandidates = startedPuzzles.ToList();
			var pauseResults = await UniTask.WhenAll(pauseCandidates.Select(p => p.EvaluatePauseConditions())).AttachExternalCancellation(progressToken);
			var puzzlesToPause = pauseCandidates.Zip(pauseResults, (puzzle, result) => new { puzzle, result }).Where(x => x.result).Select(x => x.puzzle).ToList();
			foreach (var puzzle in puzzlesToPause)
			{
				PausePuzzle(puzzle);
			}



			// RESUME
			var resumeCandidates = pausedPuzzles.ToList();
			var resumeResults = await UniTask.WhenAll(resumeCandidates.Select(p => p.EvaluateStartConditions())).AttachExternalCancellation(progressToken);
			// Resume reuses the start conditions. A puzzle paused in this same pass is excluded
			// even if those conditions now hold, so it cannot flip back within one evaluation.
			var puzzlesToResume = resumeCandidates.Zip(resumeResults, (puzzle, result) => new { puzzle, result }).Where(x => x.result && !pausedPuzzlesDuringCurrentEvaluation.Contains(x.puzzle)).Select(x => x.puzzle).ToList();
			foreach (var puzzle in puzzlesToResume)
			{
				ResumePuzzle(puzzle);
			}
		}

		/// <summary>
		/// The puzzle's own completion is awaited first. It is then marked cleared and removed from
		/// started (persisted), sibling step puzzles are cascaded, and only then is the completed
		/// event sent.
		/// </summary>
		public async UniTask CompletePuzzle(DEPuzzle puzzle, bool isPuzzleStep = false, bool isDebug = false)
		{
			// allows communication with hacking puzzle loading
			await puzzle.CompletePuzzle(isDebug).ToUniTask(this).AttachExternalCancellation(progressToken);

			SaveDataManager.Instance.SetPuzzleCleared(puzzle.puzzleId);

			// Remove from startedPuzzles
			startedPuzzles.Remove(puzzle);
			SaveDataManager.Instance.SetStartedPuzzles(startedPuzzles);

			completingPuzzle = null;
			
			// step puzzles 
			//(will not trigger if this puzzle has no parent)
			if (puzzle.ShouldClearPreviousChildPuzzles && puzzle.ParentPuzzleId != DEParentPuzzleId.None)
				await CheckForChildStepPuzzles(puzzle);
			
			// Sent after the cascade, so the sibling completions' events reach listeners before
			// this one.
			DEProgressEvent.Sender.SendPuzzleCompletedEvent(puzzle.puzzleId);

			Debug.Log($"[ProgressSystem]: {puzzle.puzzleId} has been completed");
		}

		/// <summary>
		/// Breadth-first over started puzzles sharing the completed puzzle's parent ID; the
		/// completed puzzle itself was already removed from startedPuzzles. Each sibling is
		/// completed in debug mode, a full evaluation follows, and any newly started sibling is
		/// queued. initialChildren doubles as a visited set. Example: completing A under parent P
		/// while B is started under P completes B, and if that evaluation starts C under P, C is
		/// completed next.
		/// </summary>
		private async UniTask CheckForChildStepPuzzles(DEPuzzle puzzle)
		{
			//(will not trigger if this puzzle has no parent)

			var initialChildren = startedPuzzles
				.Where(x => x.ParentPuzzleId == puzzle.ParentPuzzleId)
				.ToList();
			var queue = new Queue<DEPuzzle>(initialChildren);

			while (queue.Count > 0)
			{
				var currentChild = queue.Dequeue();
				
				// children being step puzzles will cause another iteration to get their started children
				await CompletePuzzle(currentChild, true, true);

				// ensures start conditions will be taken fresh on each iteration
				await EvaluateCurrentProgress();

				var newChildren = startedPuzzles
					.Where(x => x.ParentPuzzleId == puzzle.ParentPuzzleId && !initialChildren.Contains(x))
					.ToList();
				foreach (var child in newChildren)
				{
					queue.Enqueue(child);
					initialChildren.Add(child);
				}
			}
		}

		/// <summary>
		/// Lets a puzzle finish itself from non-async code: it completes the puzzle, then starts
		/// another evaluation.
		/// </summary>
		public async void SelfCompletePuzzle(DEPuzzle puzzle, bool isPuzzleStep = false)
		{
			try
			{
				await CompletePuzzle(puzzle, isPuzzleStep);
				EvaluateCurrentProgress();
			}
            catch (OperationCanceledException)
            {
                Debug.LogWarning("ProgressController - Canceled ongoing SelfCompletePuzzleOperation");
            }
        }

		/// <summary>
		/// Does nothing for an already started puzzle. The puzzle is added, persisted and announced
		/// before InitializePuzzle and the awaited SetupPuzzle, so it counts as started while setup
		/// is still pending.
		/// </summary>
		public async UniTask StartPuzzle(DEPuzzle puzzle, bool isDebug = false)
		{
			if (startedPuzzles.Contains(puzzle)) return;

			Debug.Log($"[ProgressSystem]: {puzzle.puzzleId} has started");
			startedPuzzles.Add(puzzle);
			SaveDataManager.Instance.SetStartedPuzzles(startedPuzzles);

            DEProgressEvent.Sender.SendPuzzleStartedEvent(puzzle.puzzleId);

            currentPuzzleId = puzzle.puzzleId;

			puzzle.InitializePuzzle();

			await puzzle.SetupPuzzle(isDebug).ToUniTask(this).AttachExternalCancellation(progressToken);
		}

		/// <summary>
		/// Moves the puzzle from started to paused, records it for this pass's resume check, and
		/// persists both lists.
		/// </summary>
		private void PausePuzzle(DEPuzzle puzzle)
		{
			Debug.Log($"[ProgressSystem]: {puzzle.puzzleId} has paused");
			pausedPuzzles.Add(puzzle);
			startedPuzzles.Remove(puzzle);
			pausedPuzzlesDuringCurrentEvaluation.Add(puzzle);
			puzzle.PausePuzzle();

			SaveDataManager.Instance.SetPausedPuzzles(pausedPuzzles);
			SaveDataManager.Instance.SetStartedPuzzles(startedPuzzles);
		}

		/// <summary>
		/// Reverses PausePuzzle by calling InitializePuzzle instead of SetupPuzzle, and no started
		/// event is sent.
		/// </summary>
		private void ResumePuzzle(DEPuzzle puzzle)
		{
			Debug.Log($"[ProgressSystem]: {puzzle.puzzleId} has resumed");
			pausedPuzzles.Remove(puzzle);
			startedPuzzles.Add(puzzle);
			puzzle.InitializePuzzle();

			SaveDataManager.Instance.SetPausedPuzzles(pausedPuzzles);
			SaveDataManager.Instance.SetStartedPuzzles(startedPuzzles);
		}

		/// <summary>
		/// Depth-first walk over completed-puzzle start conditions. A puzzle reached again is moved
		/// to the end, so after the final reversal every prerequisite precedes its dependents.
		/// Example: D requires B and C, and B requires A; pops go D, C, B, A, and reversal gives
		/// [A, B, C, D].
		/// </summary>
		public List<DEPuzzle> ResolvePuzzlePath(DEPuzzle desiredPuzzle)
		{
			if (!desiredPuzzle)
				return new List<DEPuzzle>(); // return an empty list, no puzzle to resolve

			var puzzlePath = new List<DEPuzzle>();
			var puzzleStack = new Stack<DEPuzzle>();

			puzzleStack.Push(desiredPuzzle);

			while (puzzleStack.Any())
			{
				// inspect current puzzle in LIFO manner
				var currentPuzzle = puzzleStack.Pop();

				var puzzleCompletedConditions =
					currentPuzzle.GetStartConditions().Where(condition => condition is DEPuzzleCompletedCondition);

				foreach (var condition in puzzleCompletedConditions)
					// iterate through all required puzzles, adding each to the stack
					((DEPuzzleCompletedCondition)condition).GetRequiredPuzzles()
						.ForEach(puzzleId => puzzleStack.Push(GetPuzzle(puzzleId)));

				// add current puzzle to path (moving it to the end if already added, so it precedes its dependents after reversal)
				puzzlePath.RemoveAll(puzzle => puzzle.puzzleId == currentPuzzle.puzzleId);
				puzzlePath.Add(currentPuzzle);
			}

			// reversed the path so the very first puzzle is completed first
			puzzlePath.Reverse();

			return puzzlePath;
		}

		/// <summary>
		/// Logs a warning and returns null when no puzzle in allPuzzles has the ID.
		/// </summary>
		public DEPuzzle GetPuzzle(DEPuzzleId puzzleId)
		{
			var puzzle = allPuzzles.Find(puzzle => puzzle.puzzleId == puzzleId);

			if (!puzzle) Debug.LogWarning($"Couldn't find puzzle of ID: {puzzleId}");

			return puzzle;
		}

		/// <summary>
		/// Reads the saved started IDs rather than the in-memory list.
		/// </summary>
		public bool IsPuzzleActive(DEPuzzleId puzzleId) =>
			SaveDataManager.Instance.GetStartedPuzzles().Contains(puzzleId);

		public List<DEPuzzle> GetCurrentActivePuzzles() => startedPuzzles.ToList();

		public List<DEPuzzle> GetPuzzlesForUser(DEUser user) =>
			allPuzzles
				.Where(puzzle => puzzle.User.Contains(user))
				.ToList();

		private DEPuzzleId GetCurrentPuzzle() => currentPuzzleId;

		/// <summary>
		/// Puzzles paused during evaluation or restored as paused, mirrored to save data on each
		/// pause and resume.
		/// </summary>
		private readonly List<DEPuzzle> pausedPuzzles = new();
		/// <summary>
		/// Puzzles paused in the current evaluation, cleared at the start of each pause phase and
		/// consulted by the resume phase.
		/// </summary>
		private readonly List<DEPuzzle> pausedPuzzlesDuringCurrentEvaluation = new();

		private readonly List<DEPuzzle> startedPuzzles = new();
	}
}
