/*
 * Drives a chessboard puzzle whose pieces mirror the files in a directory. A file named after a
 * board square (A1 to C2) whose requiredFileId is a known piece puts that piece on the square, and
 * files with other names put copies of that piece on numbered table slots. Initialize reads the
 * saved interactable state and respawns the black pawn unless it was taken; before trusting the
 * taken flag it checks the player's inventory for the pawn file. It then builds the lookup tables
 * and syncs the pieces silently. ValidateBoardPieces can later resync with sound. AnimateCheckMate
 * clears the black pieces and the pieces on B1 and C2, waits for the animation, places the final
 * white knight and king and saves the checkmate state, which Initialize replays on load without
 * the animation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Audio;
using Cysharp.Threading.Tasks;
using Event.Tower;
using OS.FullScreenSequence.MaxPostMall;
using Progress;
using Progress.SaveData.Tower;
using StringConstants;
using UnityEngine;
using UnityEngine.Serialization;
using Object = UnityEngine.Object;

namespace Program.Tower.Interactables.ChessRoom
{
    public class ChessboardInteractableController : TowerInteractableController
    {
        /// <summary>
        /// Hash of the animator bool that starts the checkmate animation.
        /// </summary>
        private static readonly int BeatChessboard = Animator.StringToHash("BeatChessboard");
        
        /// <summary>
        /// FormerlySerializedAs keeps the value that was serialized under the earlier field name.
        /// </summary>
        [FormerlySerializedAs("ankhPawnPrefab")]
        [SerializeField] private GameObject whitePawnPrefab;
        
        [Header("Prefabs")]
        [SerializeField] private GameObject whiteKingPrefab;
        [SerializeField] private GameObject whiteRookPrefab;
        [SerializeField] private GameObject whiteKnightPrefab;
        [SerializeField] private GameObject blackPawnPrefab;
        
        /// <summary>
        /// Maps a square to its spawned piece and ignores case. An entry can still hold a destroyed
        /// object, which is why lookups also test the object itself.
        /// </summary>
        private readonly Dictionary<string, GameObject> placedPieces = new Dictionary<string, GameObject>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// These IDs must match both the keys of chessPieces and the requiredFileId values in the
        /// chessboard directory.
        /// </summary>
        private readonly string whitePawnId = "gadmin-pawn";
        private readonly string whiteKingId = "gadmin-king";
        private readonly string whiteKnightId = "gadmin-knight";
        private readonly string whiteRookId = "gadmin-rook";
        
        
        private bool hasTakenPawn = false;

        /// <summary>
        /// Transforms for the board squares, keyed by name in InitializeBoardPositions.
        /// </summary>
        [SerializeField] private Transform a1Position;
        [SerializeField] private Transform a2Position;
        [SerializeField] private Transform a3Position;
        [SerializeField] private Transform b1Position;
        [SerializeField] private Transform b2Position;
        [SerializeField] private Transform c1Position;
        [SerializeField] private Transform c2Position;
        
        /// <summary>
        /// Table slots, each paired with the instance field that UpdateTablePiece fills or clears.
        /// </summary>
        [Header("Positions")]
        [SerializeField] private Transform rook1Pos; 
        private GameObject rook1Instance;

        [SerializeField] private Transform rook2Pos; 
        private GameObject rook2Instance;

        [SerializeField] private Transform knight1Pos;
        private GameObject knight1Instance;

        [SerializeField] private Transform knight2Pos;
        private GameObject knight2Instance;
        
        [SerializeField] private Transform kingPos;
        private GameObject kingInstance;
        
        [SerializeField] private Transform pawn1Pos;
        private GameObject pawn1Instance;
        
        [SerializeField] private Transform pawn2Pos;
        private GameObject pawn2Instance;
        
        [SerializeField] private Transform pawn3Pos;
        private GameObject pawn3Instance;
        
        [SerializeField] private Transform pawn4Pos;
        private GameObject pawn4Instance;
        
        [SerializeField] private Transform pawn5Pos;
        private GameObject pawn5Instance;
        
        [SerializeField] private Transform pawn6Pos;
        private GameObject pawn6Instance;

        [SerializeField] private Transform blackPawnPos;
        private GameObject blackPawnInstance;

        /// <summary>
        /// Scene objects rather than prefabs; they are destroyed at checkmate.
        /// </summary>
        [Header("hardcoded pieces")]
        [SerializeField] private GameObject blackKing;
        [SerializeField] private GameObject blackKnight;

        [SerializeField] private GameObject chessboardRig;
        [SerializeField] private Animator chessboardAnimator;

        /// <summary>
        /// Null until InitializeBoardPositions runs, and validation depends on both dictionaries.
        /// </summary>
        private Dictionary<string, Transform> boardPositions;
        private Dictionary<string, GameObject> chessPieces;
        public override async void Initialize()
        {
            base.Initialize();

            chessboardRig.SetActive(false);
            
            string state = TowerPersistenceRepository.Instance.GetInteractableState("int_GChessRoom_chessboard");

            if (state == "int_GChessRoom_chessboard_pickedUpBlackPawn")
            {
                // The inventory is checked only when the save says the pawn was taken; if no image
                // file with the path inventory/blackPawn.img exists, both saved flags go back to
                // default so the pawn reappears below.
                if (GuppyPersistenceRepository.Instance.GetHasTakenPawnFromTower())
                {
                    //double check inventory IDs here first
                    var inventoryFolder = await Files.FileIO.ReadDirectoryFromIDAsync("inventory", DEUser.GMaximus);
                    bool exists = false;

                    // The loop only sets exists when at least one matching file is found.
                    foreach (var file in inventoryFolder.fileList.Where(file => file.type == Models.DEFileType.img && file.GetFilepath() == "inventory/blackPawn.img"))
                    {
                        exists = true;
                    }

                    if (!exists)
                    {
                        GuppyPersistenceRepository.Instance.SetHasTakenPawnFromTower(false);
                        
                        TowerPersistenceRepository.Instance.SetInteractableState(towerInteractableSO.interactableID, "default");
                        // The local state is reset too, so the pawn is spawned in this same call.
                        state = "default";
                    }
                }
            }

            if (state == "default" )
            {
                // The pawn is spawned as a child of its slot.
                blackPawnInstance = Instantiate(blackPawnPrefab, blackPawnPos);
            }
            
            // This must come before validation, which reads both lookup dictionaries.
            InitializeBoardPositions();
            // Runs without sound so that loading the room plays no placement effects.
            await ValidateBoardPiecesAsync(withNoSFX: true);
            
            // Replays the end state of AnimateCheckMate without the animation. Validation has
            // already run, so pieces spawned from files on B1 and C2 exist and can be destroyed
            // here.
            if (state == "int_GChessRoom_chessboard_checkmate")
            {
                Destroy(blackKing);
                Destroy(blackKnight);

                if (placedPieces.TryGetValue("B1", out var bishopInstance))
                {
                    Destroy(bishopInstance);
                }
                
                if (placedPieces.TryGetValue("C2", out var queenInstance))
                { 
                    Destroy(queenInstance);
                }

                ForcePlaceFinalChessPiecesOnBoard();
            }
        }

        public override void ReceiveMessage(DETowerEvent deEvent)
        {
            base.ReceiveMessage(deEvent);
            
            switch (deEvent.Type)
            {
                case TowerEventType.CommandReceived:
                    string cmd = deEvent.Command.ToString();
                    
                    break;
            }
        }

        /// <summary>
        /// Acts only in the default state, the state in which Initialize spawned the pawn. It waits
        /// for the dissolve to finish, then plays the sound, destroys the pawn and asks for the
        /// current room's commands to be sent again.
        /// </summary>
        public async UniTask DissolveAndDestroyBlackPawn()
        {
            string state = TowerPersistenceRepository.Instance.GetInteractableState("int_GChessRoom_chessboard");
            if (state == "default")
            {
                await blackPawnInstance.GetComponent<ObjectDissolver>().DissolveObject();
                
                AudioController.PlayOneShot(FMODEvents.Instance.nr_dissolve);
                
                Destroy(blackPawnInstance);

                DETowerRoomEvent.Sender.SendUpdatedCurrentRoomCommands();
            }
        }

        private void InitializeBoardPositions()
        {
            // The case-insensitive keys let file names such as "a1" match the square "A1".
            boardPositions = new Dictionary<string, Transform>(StringComparer.OrdinalIgnoreCase)
            {
                { "A1", a1Position },
                { "A2", a2Position },
                { "A3", a3Position },
                { "B1", b1Position },
                { "B2", b2Position },
                { "C1", c1Position },
                { "C2", c2Position }
            };

            // Maps a requiredFileId to its prefab; this uses the default comparer, so piece IDs
            // are case-sensitive, unlike squares.
            chessPieces = new Dictionary<string, GameObject>()
            {
                { "gadmin-pawn", whitePawnPrefab },
                { "gadmin-king", whiteKingPrefab },
                { "gadmin-knight", whiteKnightPrefab },
                { "gadmin-rook", whiteRookPrefab },
            };
        }

        public void ValidateBoardPieces(bool withNoSFX = false)
        {
            // A non-awaiting wrapper, so the caller returns before the directory is read or any
            // piece changes.
            ValidateBoardPiecesAsync(withNoSFX).Forget();
        }

        private async UniTask ValidateBoardPiecesAsync(bool withNoSFX = false)
        {
            var fileSystem = await Files.FileIO.ReadDirectoryFromIDAsync(StringConstants.FileSysConstants.GAdmin.ChessboardFileDirectory, DEUser.NotSet);
            var allFiles = fileSystem.fileList;

            // A file counts for the board only when its name is a square and its requiredFileId is
            // a known piece.
            var chessboardFiles = allFiles
                .Where(file => boardPositions.ContainsKey(file.filename) && file.requiredFileId != null && chessPieces.ContainsKey(file.requiredFileId))
                .ToDictionary(file => file.filename, file => file, StringComparer.OrdinalIgnoreCase);

            foreach (var position in boardPositions.Keys)
            {
                bool shouldPieceBeOnBoard = chessboardFiles.ContainsKey(position);
                // Because a destroyed GameObject converts to false, a destroyed piece counts as
                // absent and gets recreated. Only presence is compared, so an existing piece stays
                // even if its file now names a different piece. For example, a file "B2" with
                // requiredFileId "gadmin-rook" and no live piece spawns a rook on B2.
                bool isPieceOnBoard = placedPieces.ContainsKey(position) && placedPieces[position];

                if (shouldPieceBeOnBoard)
                {
                    // There should be a piece at this position, but there isn't any
                    if (!isPieceOnBoard)
                    {
                        PlaceChessPieceOnBoard(chessboardFiles[position], withNoSFX: withNoSFX);
                    }
                }
                else
                {
                    // No piece should be on the board at the current position, but one exists, so remove it
                    if (isPieceOnBoard)
                    {
                        RemoveChessPieceAtPosition(position, withNoSFX: withNoSFX);
                    }
                }
            }

            // Update table chess pieces
            var tableFiles = allFiles
                .Where(file => !boardPositions.ContainsKey(file.filename))
                .ToList();

            // The fields are copied into an array so UpdateTablePiece can replace elements, and
            // are copied back afterwards because the array elements are separate from the fields.
            var rookInstances = new[] { rook1Instance, rook2Instance };
            UpdateTablePiece(whiteRookId, whiteRookPrefab, tableFiles, new[] { rook1Pos, rook2Pos }, rookInstances);
            rook1Instance = rookInstances[0];
            rook2Instance = rookInstances[1];
            
            var knightInstances = new[] { knight1Instance, knight2Instance };
            UpdateTablePiece(whiteKnightId, whiteKnightPrefab, tableFiles, new[] { knight1Pos, knight2Pos }, knightInstances);
            knight1Instance = knightInstances[0];
            knight2Instance = knightInstances[1];

            var kingInstances = new[] { kingInstance };
            UpdateTablePiece(whiteKingId, whiteKingPrefab, tableFiles, new[] { kingPos }, kingInstances);
            kingInstance = kingInstances[0];

            var pawnInstances = new[] { pawn1Instance, pawn2Instance, pawn3Instance, pawn4Instance, pawn5Instance, pawn6Instance};
            UpdateTablePiece(whitePawnId, whitePawnPrefab, tableFiles, new[] { pawn1Pos, pawn2Pos, pawn3Pos, pawn4Pos, pawn5Pos, pawn6Pos}, pawnInstances);
            pawn1Instance = pawnInstances[0];
            pawn2Instance = pawnInstances[1];
            pawn3Instance = pawnInstances[2];
            pawn4Instance = pawnInstances[3];
            pawn5Instance = pawnInstances[4];
            pawn6Instance = pawnInstances[5];
        }

        private void UpdateTablePiece(string pieceId, GameObject prefab, List<Models.DEFile> tableFiles, Transform[] positions, GameObject[] instances)
        {
            // The number of files with this piece ID sets how many slots are filled. For example,
            // with 3 pawn files, slots 0 to 2 are filled and slots 3 to 5 are cleared; files
            // beyond the number of slots are ignored.
            int count = tableFiles.Count(f => f.requiredFileId == pieceId);
            
            for (int i = 0; i < positions.Length; i++)
            {
                if (i < count)
                {
                    if (!instances[i])
                    {
                        // The piece is placed at the slot's world position and rotation but
                        // parented to this object's parent, not to the slot.
                        instances[i] = Instantiate(prefab, positions[i].position, positions[i].rotation, transform.parent);
                    }
                }
                else
                {
                    if (instances[i])
                    {
                        Destroy(instances[i]);
                        instances[i] = null;
                    }
                }
            }
        }

        public async UniTask AnimateCheckMate()
        {
           // The animator's object is enabled so the animation can play, and it is hidden again at
           // the end.
           chessboardAnimator.gameObject.SetActive(true);
           
           Destroy(blackKing);
           Destroy(blackKnight);
           
           if (placedPieces.TryGetValue("B1", out var bishopInstance))
           {
               Destroy(bishopInstance);
           }
                
           if (placedPieces.TryGetValue("C2", out var queenInstance))
           { 
               Destroy(queenInstance);
           }
           
           chessboardAnimator.SetBool(BeatChessboard, true);
           
           // Waits until layer 0 is in the "CheckMate" state with a normalized time of at least 1,
           // meaning one full pass of the clip is done; if that state is never entered, the wait
           // does not complete.
           await UniTask.WaitUntil(() => 
               chessboardAnimator.GetCurrentAnimatorStateInfo(0).IsName("CheckMate") &&
               chessboardAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f);
           
           // These instances are not recorded in placedPieces, so ValidateBoardPieces never counts
           // or removes them.
           ForcePlaceFinalChessPiecesOnBoard();
           
           chessboardAnimator.gameObject.SetActive(false);
           
           // The state is saved last, so a reload replays the checkmate only after the animation
           // has finished.
           TowerPersistenceRepository.Instance.SetInteractableState(
               towerInteractableSO.interactableID,
               "int_GChessRoom_chessboard_checkmate");
        }

        private void PlaceChessPieceOnBoard(Models.DEFile chessPieceFile, bool withNoSFX = false)
        {
            // Both indexers would throw on an unknown key; callers pass only files from the
            // filtered chessboardFiles, which guarantees both keys exist.
            GameObject chessPiecePrefab = chessPieces[chessPieceFile.requiredFileId];
            Transform position = boardPositions[chessPieceFile.filename];
            
            GameObject newChessPiece = Instantiate(chessPiecePrefab, position.position, position.rotation, transform.parent);
            // This overwrites any stale entry left by a destroyed piece on the same square.
            placedPieces[chessPieceFile.filename] = newChessPiece;
            
            if (!withNoSFX)
            {
                AudioController.PlayOneShot(FMODEvents.Instance.gadmin_evt_placeChesspieceOnBoard);
            }
        }

        private void ForcePlaceFinalChessPiecesOnBoard()
        {
            var knightPosition = boardPositions["A1"];
            var kingPosition = boardPositions["C2"];
            
            Instantiate(whiteKnightPrefab, knightPosition.position, knightPosition.rotation, transform.parent);
            Instantiate(whiteKingPrefab, kingPosition.position, kingPosition.rotation, transform.parent);

        }
        
        private void RemoveChessPieceAtPosition(string position, bool withNoSFX = false)
        {
            // A missing or already destroyed piece causes an early return, so no sound plays.
            if (!placedPieces.ContainsKey(position) || !placedPieces[position]) return;
            
            Destroy(placedPieces[position]);
            placedPieces.Remove(position);
            
            if (!withNoSFX)
            {
                // Removal plays the same sound as placement.
                AudioController.PlayOneShot(FMODEvents.Instance.gadmin_evt_placeChesspieceOnBoard);
            }
        }
    }
}
