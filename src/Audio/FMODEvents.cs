/*
 * Holds FMOD event references for sound effects and music, all assigned in the Unity inspector,
 * and exposes them through one static Instance that Awake sets. Most fields are public, so other
 * code can read a reference directly through Instance; the private ones can only be reached
 * through GetEventByDEMusicTrack, which maps a DETrackId to the matching field. BGMDictionary
 * pairs a subset of track ids with music names. GetTrackIdByMusicFilename searches that dictionary
 * in reverse to turn a name back into an id, and every id it can find has an arm in
 * GetEventByDEMusicTrack. Instance can only be used after this component's Awake has run, and any
 * later copy destroys its own GameObject.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;

namespace Audio
{
    /// <summary>
    /// Because this is a MonoBehaviour, it must be attached to a GameObject in a loaded scene
    /// before Awake can run and set Instance, and every reference below is filled in on that
    /// object's inspector.
    /// </summary>
    public class FMODEvents : MonoBehaviour
    {
        /// <summary>
        /// Unity stores each serialized field under its name, so renaming any field here drops the
        /// reference assigned in the inspector unless a FormerlySerializedAs attribute with the old
        /// name is added, as several fields further down do; moving or regrouping fields loses
        /// nothing.
        /// </summary>
        [SerializeField] public FMODUnity.EventReference mouseDownClick;
        [SerializeField] public FMODUnity.EventReference mouseUpClick;
        [SerializeField] public FMODUnity.EventReference keyboardDown;
        [SerializeField] public FMODUnity.EventReference keyboardUp;
        [SerializeField] public FMODUnity.EventReference spaceBarDown;
        [SerializeField] public FMODUnity.EventReference spaceBarUp;
        [SerializeField] public FMODUnity.EventReference alertWarning;
        [SerializeField] public FMODUnity.EventReference alertError;
        
        /// <summary>
        /// None of the fields from mouseDownClick down to nextOsLogOff has an arm in
        /// GetEventByDEMusicTrack, so these references are reachable only as public fields read
        /// through Instance.
        /// </summary>
        [SerializeField] public FMODUnity.EventReference chronologNewEntry;
        [SerializeField] public FMODUnity.EventReference wastebinEmpty;
        [SerializeField] public FMODUnity.EventReference wastebinRecover;
        [SerializeField] public FMODUnity.EventReference wastebinToss;
        [SerializeField] public FMODUnity.EventReference webSurferNavigate;
        [SerializeField] public FMODUnity.EventReference shortGlitchSound;
        [SerializeField] public FMODUnity.EventReference pizarroSpeakGlitch;
        [SerializeField] public FMODUnity.EventReference pizarroSpeakCorrupted;
        [SerializeField] public FMODUnity.EventReference pizarroSpeakWholeTone;
        [SerializeField] public FMODUnity.EventReference pizarroUninstalling;
        [SerializeField] public FMODUnity.EventReference nextOSStartupJingle;
        [SerializeField] public FMODUnity.EventReference OpenLockedFolder;
        [SerializeField] public FMODUnity.EventReference UnlockLockedFolder;
        [SerializeField] public FMODUnity.EventReference wrongPasswordSubmitted;
        [SerializeField] public FMODUnity.EventReference NextAmpButtonPress;
        [SerializeField] public FMODUnity.EventReference NextAmpRestartTrackPress;
        [SerializeField] public FMODUnity.EventReference ChronologPageTurn;
        [SerializeField] public FMODUnity.EventReference FileFlattened;
        [SerializeField] public FMODUnity.EventReference FileDeflattened;
        [SerializeField] public FMODUnity.EventReference FileDuplicated;
        [SerializeField] public FMODUnity.EventReference fileRestore;
        [SerializeField] public FMODUnity.EventReference windowMinimized;
        [SerializeField] public FMODUnity.EventReference windowMaximized;
        [SerializeField] public FMODUnity.EventReference windowClosed;
        [SerializeField] public FMODUnity.EventReference pizarroReplyButtonInteract;
        [SerializeField] public FMODUnity.EventReference pizarroOkButtonInteract;
        [SerializeField] public FMODUnity.EventReference sketchyPaintBrush;
        [SerializeField] public FMODUnity.EventReference sketchyAirBrush;
        [SerializeField] public FMODUnity.EventReference sketchyFillTool;
        [SerializeField] public FMODUnity.EventReference sketchyStampTool;
        [SerializeField] public FMODUnity.EventReference sketchyEraserTool;
        [SerializeField] public FMODUnity.EventReference terminalSuccess;
        [SerializeField] public FMODUnity.EventReference terminalFailure;
        [SerializeField] public FMODUnity.EventReference randomTerminalBeep;
        [SerializeField] public FMODUnity.EventReference dialogConfirm;
        [SerializeField] public FMODUnity.EventReference dialogCancel;
        [SerializeField] public FMODUnity.EventReference loginScreenUserSelected;
        [SerializeField] public FMODUnity.EventReference loginBloop;
        [SerializeField] public FMODUnity.EventReference nextOsLogOff;

        [SerializeField] public FMODUnity.EventReference nextSumButtonClick;

        /// <summary>
        /// Lets Unity load a value saved under the old, differently capitalised name into this
        /// field; keep the attribute while any scene or prefab may still hold data under that old
        /// name, or the assigned event is lost on load.
        /// </summary>
        [FormerlySerializedAs("titleOptionOnHOver")]
        [SerializeField]
        public FMODUnity.EventReference titleOptionOnHover;

        [SerializeField] public FMODUnity.EventReference gameStartSelected;
        [SerializeField] public FMODUnity.EventReference userLogin;
        [SerializeField] public FMODUnity.EventReference userSelectionTransition;
        [SerializeField] public FMODUnity.EventReference biosNavigationUp;
        [SerializeField] public FMODUnity.EventReference biosNavigationDown;
        [SerializeField] public FMODUnity.EventReference biosSettingAdjustLeft;
        [SerializeField] public FMODUnity.EventReference biosSettingAdjustRight;
        [SerializeField] public FMODUnity.EventReference biosSubmit;
        /// <summary>
        /// There are five numbered glitch references, each a separate field with no track-id arm,
        /// so callers that choose between them must name the field directly.
        /// </summary>
        [SerializeField] public FMODUnity.EventReference glitch1;
        [SerializeField] public FMODUnity.EventReference glitch2;
        [SerializeField] public FMODUnity.EventReference glitch3;
        [SerializeField] public FMODUnity.EventReference glitch4;
        [SerializeField] public FMODUnity.EventReference glitch5;
        [SerializeField] public FMODUnity.EventReference crashTone;
        [SerializeField] public FMODUnity.EventReference workingHDD;
        /// <summary>
        /// This field is private, but SerializeField keeps it visible and saved in the inspector;
        /// other code reaches it only through GetEventByDEMusicTrack(DETrackId.WhiteNoiseAmbient),
        /// not through Instance.
        /// </summary>
        [SerializeField] private FMODUnity.EventReference whiteNoise;

        // Intro
        [SerializeField] public FMODUnity.EventReference computerBootup;
        /// <summary>
        /// GetEventByDEMusicTrack returns this for DETrackId.TitleScreenBootup, computerBootup
        /// above for ComputerBootup, and bootupSequence below for BootupSequence. None of these
        /// three ids has a BGMDictionary entry, so GetTrackIdByMusicFilename can never produce
        /// them.
        /// </summary>
        [SerializeField] public FMODUnity.EventReference titleScreen;
        [SerializeField] public FMODUnity.EventReference bootupSequence;
        
        // --- BIOS ---
        [SerializeField] public FMODUnity.EventReference guppy_chrono_bgm;
        /// <summary>
        /// guppy_chrono_bgm above is the result for DETrackId.GuppyChronolog, whose dictionary name
        /// comes from StringConstants rather than a literal.
        /// </summary>
        [SerializeField] public FMODUnity.EventReference bios_bolero;
        
        // Pizarro Intro
        [SerializeField] public FMODUnity.EventReference pizarroSpawn;
        [SerializeField] public FMODUnity.EventReference pizarroSpeak;
        [SerializeField] public FMODUnity.EventReference puzzleSuccess;
        [SerializeField] public FMODUnity.EventReference puzzleSuccessAlt;
        
        // --- Halibut ---
        [SerializeField] public FMODUnity.EventReference hal_chrono_bgm;
        /// <summary>
        /// This field is private, so it is reachable only as the result for DETrackId.RockyShore,
        /// whose dictionary name is the literal "RockyShore". The id and the field name do not
        /// match, so trace it through the switch, not by its name.
        /// </summary>
        [SerializeField] private FMODUnity.EventReference hal_pzl_0_bgm_prologue;
        /// <summary>
        /// GetEventByDEMusicTrack returns this for DETrackId.GoIn, which BGMDictionary pairs with
        /// the literal "GoIn".
        /// </summary>
        [SerializeField] public FMODUnity.EventReference hal_pzl_1_bgm_cave;
        /// <summary>
        /// This field is returned both for CaveAncientRuins and for SewerTunnels. In the same way,
        /// narrowTunnel serves CaveNarrowTunnel and SewerEntrance, and crossroads serves
        /// CaveCrossroads and Catacombs, so reassigning any of these three fields changes what two
        /// track ids play.
        /// </summary>
        [SerializeField] public FMODUnity.EventReference hal_pzl_2_bgm_ancientRuins;
        [SerializeField] public FMODUnity.EventReference hal_pzl_3_bgm_narrowTunnel;
        [SerializeField] public FMODUnity.EventReference hal_pzl_4_bgm_crossroads;
        [SerializeField] public FMODUnity.EventReference hal_pzl_5_bgm_dareToSayMyName;
        [SerializeField] public FMODUnity.EventReference hal_pzl_6_bgm_fleetingFace;
        /// <summary>
        /// GetEventByDEMusicTrack returns this for DETrackId.FireCrackling; that id has no
        /// dictionary entry, so a name lookup cannot lead here.
        /// </summary>
        [SerializeField] public FMODUnity.EventReference hal_pzl_6_amb_fireCrackling;
        [SerializeField] public FMODUnity.EventReference hal_pzl_7_bgm_sanctum;
        /// <summary>
        /// The switch returns this for DETrackId.DeepCave, paired in BGMDictionary with the literal
        /// "DeepCave"; the field and id names differ.
        /// </summary>
        [SerializeField] public FMODUnity.EventReference hal_pzl_8_deadEnd;
        [SerializeField] public FMODUnity.EventReference hal_pzl_9_altar;
        /// <summary>
        /// The switch returns this for DETrackId.HalP0TempleIntro, and the field below for
        /// HalP1Podium.
        /// </summary>
        [SerializeField] public FMODUnity.EventReference hal_pzl_p0_podiumIntro;
        /// <summary>
        /// Data saved under hal_pzl_10_podium loads into this field, so scenes saved before the
        /// rename still resolve DETrackId.HalP1Podium to the event assigned back then.
        /// </summary>
        [FormerlySerializedAs("hal_pzl_10_podium")] [SerializeField] public FMODUnity.EventReference hal_pzl_p1_podium;
        [SerializeField] public FMODUnity.EventReference hal_pzl_a1_scales;
        [SerializeField] public FMODUnity.EventReference hal_pzl_a2_spells;
        /// <summary>
        /// Returned for DETrackId.HalT1HallOfMirrors. BGMDictionary pairs that id with the literal
        /// "HalT1HallIOfMirrors", and GetTrackIdByMusicFilename finds it only when given exactly
        /// that spelling.
        /// </summary>
        [SerializeField] public FMODUnity.EventReference hal_pzl_t1_hallOfMirrors;
        /// <summary>
        /// Data saved under hal_pzl_t1_hourglass loads here. That old name differs from
        /// hal_pzl_t1_hallOfMirrors above, so the two fields never compete for the same saved
        /// value.
        /// </summary>
        [FormerlySerializedAs("hal_pzl_t1_hourglass")] [SerializeField] public FMODUnity.EventReference hal_pzl_t2_hourglass;
        [SerializeField] public FMODUnity.EventReference hal_pzl_r1_sortBy;
        [SerializeField] public FMODUnity.EventReference hal_pzl_r2_about;
        /// <summary>
        /// Returned for DETrackId.HalR2AboutEnd, paired in BGMDictionary with the literal
        /// "HalR2AboutEnd".
        /// </summary>
        [SerializeField] public FMODUnity.EventReference hal_pzl_r2_aboutEnd;
        
        // Halibut Puzzle Specific SFX
        [SerializeField] public FMODUnity.EventReference p1lightUpTorch;
        /// <summary>
        /// The sound effects from here down to halibutRenameSFX have no arm in
        /// GetEventByDEMusicTrack and no dictionary entry; code reaches them only as public fields.
        /// </summary>
        [SerializeField] public FMODUnity.EventReference blueScreenSFX;
        [SerializeField] public FMODUnity.EventReference hanoiStonesSFX;
        [SerializeField] public FMODUnity.EventReference crashSequenceGlitching;
        [SerializeField] public FMODUnity.EventReference a1ScalesShift;
        [SerializeField] public FMODUnity.EventReference a1ScalesBalance;
        [SerializeField] public FMODUnity.EventReference a2CorrectMagicWord;
        [SerializeField] public FMODUnity.EventReference t2Sandfall;
        [SerializeField] public FMODUnity.EventReference r1MeltingHand;
        [SerializeField] public FMODUnity.EventReference r2Redirection;
        /// <summary>
        /// There are six separate numbered spawn references; choosing among them by number has to
        /// happen in calling code, since no member here indexes them.
        /// </summary>
        [SerializeField] public FMODUnity.EventReference r2MummySpawn1;
        [SerializeField] public FMODUnity.EventReference r2MummySpawn2;
        [SerializeField] public FMODUnity.EventReference r2MummySpawn3;
        [SerializeField] public FMODUnity.EventReference r2MummySpawn4;
        [SerializeField] public FMODUnity.EventReference r2MummySpawn5;
        [SerializeField] public FMODUnity.EventReference r2MummySpawn6;
        [SerializeField] public FMODUnity.EventReference r2RitualTransition;
        [SerializeField] public FMODUnity.EventReference hallOfMirrorsIncorrectPath;
        [SerializeField] public FMODUnity.EventReference hallOfMirrorsFinishMaze;
        [SerializeField] public FMODUnity.EventReference hallOfMirrorsStartMaze;
        [SerializeField] public FMODUnity.EventReference hallOfMirrorsPizarroJumpScare;
        [SerializeField] public FMODUnity.EventReference podiumGemOnPlace;
        
        // Hanoi Puzzle
        [SerializeField] public FMODUnity.EventReference deadEndRocks;

        // Altar Puzzle
        [SerializeField] public FMODUnity.EventReference templeCeilingOpen;
        
        // Sanctuary Puzzle
        [SerializeField] public FMODUnity.EventReference scratchTemple;
        /// <summary>
        /// Data saved under skeletonKeyRename loads into halibutRenameSFX; removing this attribute
        /// would leave the field unassigned in any scene still saved with the old name.
        /// </summary>
        [FormerlySerializedAs("skeletonKeyRename")]
        [SerializeField] public FMODUnity.EventReference halibutRenameSFX;
        
        // --- Maximus ---
        [SerializeField] public FMODUnity.EventReference max_chrono_bgm;
        /// <summary>
        /// This field is private and reachable only through DETrackId.MaxPrologueSkyline, which has
        /// no BGMDictionary entry.
        /// </summary>
        [SerializeField] private FMODUnity.EventReference max_prologue_skyline;
        
        // --- While Next Rooms is Open ---
        [SerializeField] public FMODUnity.EventReference closetPopBGM;

        // --- Admin ---
        [SerializeField] public FMODUnity.EventReference admin_chrono_bgm;
        /// <summary>
        /// This field is private and returned for DETrackId.EndlessTower, whose dictionary name is
        /// the literal "endless-tower.amp". GetTrackIdByMusicFilename("endless-tower.amp") gives
        /// EndlessTower, which resolves to this field, but "endless-tower" without the suffix
        /// matches nothing. closetPopBGM above is the result for DETrackId.Abandoned.
        /// </summary>
        [SerializeField] private FMODUnity.EventReference mazeBelowTowerBGM;

        // ---- The Tower ---
        [SerializeField] private FMODUnity.EventReference tower_track_mainMenu;
        /// <summary>
        /// The private tower tracks here are returned for TowerMainMenu, TowerF1 and TowerF7
        /// respectively, and their dictionary names come from StringConstants.BGMTrackConstants.
        /// </summary>
        [SerializeField] private FMODUnity.EventReference tower_track_f1;
        /// <summary>
        /// terminal_encrypt_bgm below is private and returned for DETrackId.TerminalEncryptBGM,
        /// which has no dictionary entry.
        /// </summary>
        [SerializeField] private FMODUnity.EventReference tower_track_f7;

        // Terminal Throughput
        [SerializeField] private FMODUnity.EventReference terminal_encrypt_bgm;

        // -----------------------
        // --- PROTOTYPE SONGS ---
        // -----------------------
        
        // --- Next-rooms ---
        [SerializeField] public FMODUnity.EventReference nr_mallMusic; // Mallwide
        /// <summary>
        /// This field is returned for NextRoomsMainMenu, and nr_mallMusic above is the result for
        /// NextRooms_Test. Field and id names do not line up, so the switch is the only mapping
        /// between them.
        /// </summary>
        [SerializeField] public FMODUnity.EventReference nr_mainMenu;
        [SerializeField] public FMODUnity.EventReference nr_roomieRoom;
        /// <summary>
        /// Returned for DETrackId.NextRoomsLightsOut; note the field says lightsOff while the id
        /// says LightsOut.
        /// </summary>
        [SerializeField] public FMODUnity.EventReference nr_lightsOff;
        /// <summary>
        /// These two fields are returned for MazeBGM and MazereversedBGM, which BGMDictionary names
        /// through nr_mazeBgm and nr_mazeReversedBgm.
        /// </summary>
        [SerializeField] public FMODUnity.EventReference nr_mazeScreenSaverMusic;
        [SerializeField] public FMODUnity.EventReference nr_mazeScreenSaverReversedMusic;
        [SerializeField] public FMODUnity.EventReference nr_aquariumMusic;
        [SerializeField] public FMODUnity.EventReference nr_magicStoreMusic;
        [SerializeField] public FMODUnity.EventReference nr_hallwayMusic;
        [SerializeField] public FMODUnity.EventReference nr_janitorClosetMusic;
        [SerializeField] public FMODUnity.EventReference nr_timeMazeMusic;
        [SerializeField] public FMODUnity.EventReference nr_maxRoomMusic;
        [SerializeField] public FMODUnity.EventReference nr_vhsStoreMusic;
        [SerializeField] public FMODUnity.EventReference nr_petStoreMusic;
        [SerializeField] public FMODUnity.EventReference nr_artStoreMusic;
        [SerializeField] public FMODUnity.EventReference nr_firstFloorMusic;
        [SerializeField] public FMODUnity.EventReference nr_secondFloorMusic;
        [SerializeField] public FMODUnity.EventReference nr_elevatorMusic;
        /// <summary>
        /// The two CD player fields are returned for MaxCDPlayer and FemurCDPlayer; neither id is
        /// in BGMDictionary.
        /// </summary>
        [SerializeField] public FMODUnity.EventReference nr_maxCDPlayerMusic;
        [SerializeField] public FMODUnity.EventReference nr_femurCDPlayerMusic;
        [SerializeField] public FMODUnity.EventReference nr_arcadeMusic;
        [SerializeField] public FMODUnity.EventReference nr_underConstructionMusic;
        [SerializeField] public FMODUnity.EventReference nr_photoLabMusic;
        [SerializeField] public FMODUnity.EventReference nr_photoLabAfterDarkRoomMusic;
        [SerializeField] public FMODUnity.EventReference nr_fullScreenSequenceMusic;
        [SerializeField] public FMODUnity.EventReference nr_skylineMusic;
        [SerializeField] public FMODUnity.EventReference nr_corkboardMusic;
        /// <summary>
        /// Returned for DETrackId.PostMallFullScreenSequence. nr_fullScreenSequenceMusic above is a
        /// separate field with no arm in the switch.
        /// </summary>
        [SerializeField] public FMODUnity.EventReference postNextRoomsFSSBMG;
        
        // --- Title Screen Stuff ---
        [SerializeField] public FMODUnity.EventReference nr_wiwiSteps;
        
        // --- Arcade Store
        [SerializeField] public FMODUnity.EventReference nr_vendingMachineInsertCoin;
        [SerializeField] public FMODUnity.EventReference nr_vendingMachineEmpty;
        [SerializeField] public FMODUnity.EventReference nr_vendingMachinePickupCoin;

        // --- Fountain Room
        [SerializeField] public FMODUnity.EventReference nr_fountain;
        [SerializeField] public FMODUnity.EventReference nr_dissolve;

        // --- Generics
        [SerializeField] public FMODUnity.EventReference nr_baseInteract;
        [SerializeField] public FMODUnity.EventReference nr_navigationClick;
        [SerializeField] public FMODUnity.EventReference nr_conversationButtonClick;
        [SerializeField] public FMODUnity.EventReference nr_conversationLeaveButtonClick;
        [SerializeField] public FMODUnity.EventReference nr_corkBoardInteract;
        /// <summary>
        /// Data saved under nr_cantGetOutOfMaxRoom loads into nr_NotAllowed, so scenes saved before
        /// the rename keep the assigned event.
        /// </summary>
        [FormerlySerializedAs("nr_cantGetOutOfMaxRoom")]
        [SerializeField] public FMODUnity.EventReference nr_NotAllowed;
        [SerializeField] public FMODUnity.EventReference nr_Notification;
        [SerializeField] public FMODUnity.EventReference nr_GetItemNotification;
        [SerializeField] public FMODUnity.EventReference nr_GetPolaroidNotification;
        [SerializeField] public FMODUnity.EventReference nr_janitorClosetDeadBodyFalling;
        [SerializeField] public FMODUnity.EventReference nr_lockedDoor;
        [SerializeField] public FMODUnity.EventReference nr_mazeLockedDoor;
        [SerializeField] public FMODUnity.EventReference nr_rollingMetalDoor;
        [SerializeField] public FMODUnity.EventReference nr_darkRoomDoor;
        [SerializeField] public FMODUnity.EventReference nr_puzzleSuccess;
        [SerializeField] public FMODUnity.EventReference nr_openDoor;
        [SerializeField] public FMODUnity.EventReference nr_timeMazeDoor;
        [SerializeField] public FMODUnity.EventReference nr_nonoGramDoorSuccess;
        [SerializeField] public FMODUnity.EventReference nr_elevatorDoor;
        [SerializeField] public FMODUnity.EventReference nr_elevatorDoorLight;

        // --- TVs ---
        [SerializeField] public FMODUnity.EventReference nr_tvStack;
        /// <summary>
        /// This is separate from the private whiteNoise field: DETrackId.WhiteNoiseAmbient returns
        /// whiteNoise, not this one.
        /// </summary>
        [SerializeField] public FMODUnity.EventReference nr_tvWhiteNoise;
        /// <summary>
        /// The TV fields from here through nr_tvBlueberrySummer are returned for RodAndReel,
        /// SlasherFest, DreamInGauche, AppleSpring, WinterMelon and BlueberrySummer. Each of those
        /// ids also has a BGMDictionary name taken from StringConstants.
        /// </summary>
        [SerializeField] public FMODUnity.EventReference nr_tvRoodAndReel;
        [SerializeField] public FMODUnity.EventReference nr_tvSlasherFest;
        [SerializeField] public FMODUnity.EventReference nr_tvDreamInGauche;
        [SerializeField] public FMODUnity.EventReference nr_tvAppleSpring;
        [SerializeField] public FMODUnity.EventReference nr_tvWinterMelon;
        [SerializeField] public FMODUnity.EventReference nr_tvBlueberrySummer;

        // Roomie Room
        [SerializeField] public FMODUnity.EventReference nr_roomieAdded;
        [SerializeField] public FMODUnity.EventReference nr_roomieSpeech;
        [SerializeField] public FMODUnity.EventReference nr_pickupItem;
        [SerializeField] public FMODUnity.EventReference nr_storeInPocket;

        // Time Maze
        [SerializeField] public FMODUnity.EventReference nr_timeMazeSuccessExit;

        // Zones
        [SerializeField] public FMODUnity.EventReference nr_firstTimeEnteringMall;

        // Max Room
        [SerializeField] public FMODUnity.EventReference nr_maxRoomPrinting;

        // Sticker Machine
        [SerializeField] public FMODUnity.EventReference nr_stickerAdhesive;
        
        // Broken Circuits
        [SerializeField] public FMODUnity.EventReference nr_elevatorAmbiance;
        [SerializeField] public FMODUnity.EventReference nr_janitorClosetBrokenCircuitsBadInput;
        [SerializeField] public FMODUnity.EventReference nr_janitorClosetBrokenCircuitsGoodInput;
        [SerializeField] public FMODUnity.EventReference nr_janitorClosetBrokenCircuitsFixed;
        
        // Janitor Closet
        [SerializeField] public FMODUnity.EventReference nr_janitorClosetBrokenCircuits;
        [SerializeField] public FMODUnity.EventReference nr_janitorClosetOpeningLocker;
        [SerializeField] public FMODUnity.EventReference nr_janitorClosetBloodCorpseFalling;

        // Maze
        [SerializeField] public FMODUnity.EventReference nr_mazeGrassSteps;
        [SerializeField] public FMODUnity.EventReference nr_flipDodecaedro;
        [SerializeField] public FMODUnity.EventReference nr_flipDodecaedroReversed;
        [SerializeField] public FMODUnity.EventReference nr_mazeKeyTaken;
        [SerializeField] public FMODUnity.EventReference nr_ExitMaze;
        [SerializeField] public FMODUnity.EventReference nr_OpenDoorMaze;
        [SerializeField] public FMODUnity.EventReference nr_VhsInsert;
        
        // Time Maze
        [SerializeField] public FMODUnity.EventReference nr_TimeMazeWrongPath;
        
        // Photo Lab
        [SerializeField] public FMODUnity.EventReference nr_PhotoLabPhotoTaken;
        [SerializeField] public FMODUnity.EventReference nr_VhsStorePhotoBoothPhotoTaken;

        // Maze NPC
        [SerializeField] public FMODUnity.EventReference nr_zarrohIdle;
        [SerializeField] public FMODUnity.EventReference nr_zarrohMusic;

        // Pet Store
        [SerializeField] public FMODUnity.EventReference nr_petStoreRegister;
        
        // Aquarium Room
        [SerializeField] public FMODUnity.EventReference nr_aquariumBubbles;
        [SerializeField] public FMODUnity.EventReference nr_petStoreCleanGlassLoop;
        [SerializeField] public FMODUnity.EventReference nr_magicStoreMagicBallIndividualShake;
        [SerializeField] public FMODUnity.EventReference nr_magicStoreGlassBoxOpen;
        [SerializeField] public FMODUnity.EventReference nr_cardDeckShuffle;
        [SerializeField] public FMODUnity.EventReference nr_cardDeckDraw;
        
        // Wormhole
        [SerializeField] public FMODUnity.EventReference wormhole_warpIn;
        [SerializeField] public FMODUnity.EventReference wormhole_warpOut;
        [SerializeField] public FMODUnity.EventReference wormhole_explosion;
        [SerializeField] public FMODUnity.EventReference wormhole_menuOption;
        [SerializeField] public FMODUnity.EventReference wormhole_lineBeam;
        [SerializeField] public FMODUnity.EventReference wormhole_trackingEnemyPropulsion;
        [SerializeField] public FMODUnity.EventReference wormhole_straightEnemyPropulsion;
        [SerializeField] public FMODUnity.EventReference wormhole_sineWaveEnemyPropulsion;
        [SerializeField] public FMODUnity.EventReference wormhole_expandingEnemyPropulsion;
        [SerializeField] public FMODUnity.EventReference wormhole_enemyCharging;
        [SerializeField] public FMODUnity.EventReference nr_corkboardShuffle;
        [SerializeField] public FMODUnity.EventReference nr_corkboardGlitchSequence;

        [SerializeField] public FMODUnity.EventReference nr_mannequinClothesChanged;
        
        // TOWER SFX --------
        [SerializeField] public FMODUnity.EventReference tower_int_f1orbRoom_leftbanner;
        [SerializeField] public FMODUnity.EventReference tower_int_f1orbRoom_middlebanner;
        [SerializeField] public FMODUnity.EventReference tower_int_f1orbRoom_rightbanner;
        [SerializeField] public FMODUnity.EventReference tower_int_f1orbRoom_book;
        [SerializeField] public FMODUnity.EventReference tower_cursorHover;
        [SerializeField] public FMODUnity.EventReference tower_dollyMovement;
        [SerializeField] public FMODUnity.EventReference tower_int_f1orbRoom_inkBottle;
        [SerializeField] public FMODUnity.EventReference tower_mainMenuStartButton;
        [SerializeField] public FMODUnity.EventReference tower_int_f1mainHall_gate;
        [SerializeField] public FMODUnity.EventReference tower_evt_f1mainHall_openGate;
        [SerializeField] public FMODUnity.EventReference tower_int_f1orbRoom_orb;
        [SerializeField] public FMODUnity.EventReference tower_evt_f1portraitRoom_lever;
        [SerializeField] public FMODUnity.EventReference tower_amb_outside_windBlowing;
        [SerializeField] public FMODUnity.EventReference tower_int_f1portraitRoom_portrait;
        [SerializeField] public FMODUnity.EventReference tower_evt_outside_openDoor;
        [SerializeField] public FMODUnity.EventReference tower_amb_f1_torches;
        [SerializeField] public FMODUnity.EventReference tower_evt_outside_moonTablet;
        [SerializeField] public FMODUnity.EventReference tower_evt_outside_tabletDissolve;
        [SerializeField] public FMODUnity.EventReference tower_evt_f1orbRoom_bannerDissolve;
        [SerializeField] public FMODUnity.EventReference tower_evt_f1orbRoom_failedSequence;
        [SerializeField] public FMODUnity.EventReference tower_evt_f1orbRoom_correctSequence;
        [SerializeField] public FMODUnity.EventReference tower_evt_outside_moon;
        [SerializeField] public FMODUnity.EventReference tower_evt_outside_gate;
        [SerializeField] public FMODUnity.EventReference tower_evt_outside_lever;
        [SerializeField] public FMODUnity.EventReference tower_evt_outside_leverLower;
        [SerializeField] public FMODUnity.EventReference tower_evt_outside_gateOpen;
        [SerializeField] public FMODUnity.EventReference tower_evt_f1mainHall_note;
        [SerializeField] public FMODUnity.EventReference tower_ui_storyteller;
        [SerializeField] public FMODUnity.EventReference tower_evt_start_cmd;
        [SerializeField] public FMODUnity.EventReference tower_evt_hover_cmdButton;
        [SerializeField] public FMODUnity.EventReference tower_evt_navigate_scene;
        [SerializeField] public FMODUnity.EventReference tower_evt_f1portraitRoom_mindHijack;
        [SerializeField] public FMODUnity.EventReference tower_evt_f1portraitRoom_stopMindHijack;
        [SerializeField] public FMODUnity.EventReference tower_evt_f7windowRoom_sword;
        [SerializeField] public FMODUnity.EventReference tower_evt_f7windowRoom_gems;
        [SerializeField] public FMODUnity.EventReference tower_evt_f7windowRoom_chalice;
        [SerializeField] public FMODUnity.EventReference tower_evt_f7windowRoom_palette;
        [SerializeField] public FMODUnity.EventReference tower_evt_f7windowRoom_camera;
        [SerializeField] public FMODUnity.EventReference tower_evt_f7windowRoom_medallion;
        [SerializeField] public FMODUnity.EventReference tower_interactable_glitch_transition;
        [SerializeField] public FMODUnity.EventReference tower_orb_toggle;
        [SerializeField] public FMODUnity.EventReference tower_movement_turn;
        [SerializeField] public FMODUnity.EventReference tower_movement_forward;
        /// <summary>
        /// Returned for DETrackId.EndCredits, which has no BGMDictionary entry.
        /// </summary>
        [SerializeField] public FMODUnity.EventReference endCredits;
        
        // GUPPY 
        // SFX
        [SerializeField] public FMODUnity.EventReference guppy_desktopGlitch;
        [SerializeField] public FMODUnity.EventReference ghal_evt_mazeMistake;
        [SerializeField] public FMODUnity.EventReference ghal_evt_mazeFinish;
        [SerializeField] public FMODUnity.EventReference gmax_evt_trashBurn;
        [SerializeField] public FMODUnity.EventReference gadmin_evt_takeBlackPawn;
        [SerializeField] public FMODUnity.EventReference gadmin_evt_placeChesspieceOnBoard;
        [SerializeField] public FMODUnity.EventReference gadmin_evt_knockChesspiece;
        [SerializeField] public FMODUnity.EventReference gadmin_evt_moveChesspiece;
        [SerializeField] public FMODUnity.EventReference gadmin_evt_mirrorInteract;
        [SerializeField] public FMODUnity.EventReference gadmin_evt_alchemicCircleInteract;
        [SerializeField] public FMODUnity.EventReference gadmin_evt_bishopInteract;
        [SerializeField] public FMODUnity.EventReference gup_evt_shipsWheel;
        [SerializeField] public FMODUnity.EventReference gup_evt_woodenChest;
        /// <summary>
        /// Returned for DETrackId.GuppyDesktopBGM, which has no dictionary entry, so it can be
        /// requested only by id.
        /// </summary>
        [SerializeField] public FMODUnity.EventReference gup_desktopTrack;

        // BGM
        [SerializeField] public FMODUnity.EventReference wormHoleBMG;
        /// <summary>
        /// Returned for DETrackId.MineSnifferBGM, and wormHoleBMG above for WormHoleBMG; both ids
        /// are named in BGMDictionary through StringConstants.
        /// </summary>
        [SerializeField] public FMODUnity.EventReference mineSnifferBMG;
        [SerializeField] public FMODUnity.EventReference ms_uiAdvance;
        [SerializeField] public FMODUnity.EventReference ms_uiBack;
        [SerializeField] public FMODUnity.EventReference ms_revealSquare;
        [SerializeField] public FMODUnity.EventReference ms_setFlag;
        [SerializeField] public FMODUnity.EventReference ms_revealBomb;
        [SerializeField] public FMODUnity.EventReference ms_revealLastSquare;
        [SerializeField] public FMODUnity.EventReference ms_revealSecretSquare;
        [SerializeField] public FMODUnity.EventReference ms_gameEndNewHighscore;
        [SerializeField] public FMODUnity.EventReference ms_petDog;
        [SerializeField] public FMODUnity.EventReference ms_genericGameEnd;
        [SerializeField] public FMODUnity.EventReference ms_gameEndLost;
        [SerializeField] public FMODUnity.EventReference ms_vendingMachineMode;

        
        // FMSG
        [SerializeField] public FMODUnity.EventReference fssMaxSpeak;
        [SerializeField] public FMODUnity.EventReference fssDeSpeak;
        [SerializeField] public FMODUnity.EventReference fssSystemSpeak;
        [SerializeField] public FMODUnity.EventReference dissolveOut;
        [SerializeField] public FMODUnity.EventReference dissolveCrossfade;
        [SerializeField] public FMODUnity.EventReference dissolveIn;
        [SerializeField] public FMODUnity.EventReference spawnFSSWindow;
        [SerializeField] public FMODUnity.EventReference statueCrack1;
        [SerializeField] public FMODUnity.EventReference statueCrack2;
        [SerializeField] public FMODUnity.EventReference statueCrack3;
        [SerializeField] public FMODUnity.EventReference statueHeadCrash;
        [SerializeField] public FMODUnity.EventReference statueHeadFalling;
        
        // VFX
        [SerializeField] public FMODUnity.EventReference grainyVFXTransition;
        [SerializeField] public FMODUnity.EventReference corruptedCutsceneSFX;
        [SerializeField] public FMODUnity.EventReference dreadText;
        
        // HRDemo
        [SerializeField] public FMODUnity.EventReference demoHighlightReelEnderSound;
        
        /// <summary>
        /// The two private references here are returned for HighPassSnapshot and GlitchSnapshot;
        /// neither id has a dictionary entry.
        /// </summary>
        [SerializeField] private FMODUnity.EventReference highPassSnapshot;
        [SerializeField] private FMODUnity.EventReference glitchSnapshot;

        // MineSniffer
        [FormerlySerializedAs("mazeSteps")]
        [SerializeField] public FMODUnity.EventReference mazeStep;
        [SerializeField] public FMODUnity.EventReference countdownSpawn;
        [SerializeField] public FMODUnity.EventReference FAQSpawn;
        [SerializeField] public FMODUnity.EventReference countdownStart;
        [SerializeField] public FMODUnity.EventReference countdownEnd;
        [SerializeField] public FMODUnity.EventReference yellAbsentJingle;

        [SerializeField] private FMODUnity.EventReference mazeAmbientBGM;
        [SerializeField] public FMODUnity.EventReference mazeAmbientScratches;
        [SerializeField] public FMODUnity.EventReference mazeMonster;

        /// <summary>
        /// Awake points this at the first surviving copy. It is not reset here when that copy is
        /// destroyed, but Unity's overloaded equality then reports it as null, which lets a later
        /// copy replace it in Awake.
        /// </summary>
        public static FMODEvents Instance;

        /// <summary>
        /// Because it is static, it is built once before first use and shared regardless of
        /// Instance. Every key here has an arm in GetEventByDEMusicTrack, but many arms have no
        /// key, so only these ids can come back from a name lookup. The collection initializer
        /// calls Add, so listing the same key twice throws when the type is initialized.
        /// </summary>
        public static readonly Dictionary<DETrackId, string> BGMDictionary = new Dictionary<DETrackId, string>()
        {
            { DETrackId.RockyShore, "RockyShore" },
            { DETrackId.GoIn, "GoIn" },
            { DETrackId.DeepCave, "DeepCave" },
            { DETrackId.CaveAncientRuins, "CaveAncientRuins" },
            { DETrackId.CaveNarrowTunnel, "CaveNarrowTunnel" },
            { DETrackId.CaveCrossroads, "CaveCrossroads" },
            { DETrackId.CaveDareToSayMyName, "CaveDareToSayMyName" },
            { DETrackId.CaveFleetingFace, "CaveFleetingFace" },
            { DETrackId.HalP7Sanctum, "HalP7Sanctum" },
            { DETrackId.P9HanoiAltar, "P9HanoiAltar" },
            { DETrackId.HalP0TempleIntro, "HalP0TempleIntro" },
            { DETrackId.HalP1Podium, "HalP1Podium" },
            { DETrackId.HalA1Scales, "HalA1Scales" },
            { DETrackId.HalA2Spells, "HalA2Spells" },
            { DETrackId.HalT1HallOfMirrors, "HalT1HallIOfMirrors" },
            { DETrackId.HalT2Hourglass, "HalT2Hourglass" },
            { DETrackId.HalR1SortBy, "HalR1SortBy" },
            { DETrackId.HalR2About, "HalR2About" },
            { DETrackId.HalR2AboutEnd, "HalR2AboutEnd" },
            { DETrackId.HalibutChronolog, StringConstants.UserConstants.HalibutChronologTrackLocKey },
            { DETrackId.MaximusChronolog, StringConstants.UserConstants.MaximusChronologTrackTitle },
            { DETrackId.AdminChronolog, StringConstants.UserConstants.AdminChronologTrackTitle },
            { DETrackId.GuppyChronolog, StringConstants.UserConstants.GuppyChronologTrackTitle },
            { DETrackId.NextRooms_Test, StringConstants.BGMTrackConstants.nr_test },
            { DETrackId.NextRoomsLightsOut, StringConstants.BGMTrackConstants.nr_lightsOut },
            { DETrackId.NextRoomsMainMenu, StringConstants.BGMTrackConstants.nr_mainMenu },
            { DETrackId.NextRoomsPetStore, StringConstants.BGMTrackConstants.nr_petStore },
            { DETrackId.NextRoomsElevator, StringConstants.BGMTrackConstants.nr_elevator },
            { DETrackId.NextRoomsJanitorCloset, StringConstants.BGMTrackConstants.nr_janitorClosetMusic },
            { DETrackId.NextRoomsVHSStore, StringConstants.BGMTrackConstants.nr_vhsStoreMusic },
            { DETrackId.NextRoomsArtStore, StringConstants.BGMTrackConstants.nr_artStoreMusic },
            { DETrackId.NextRoomsMagicStore, StringConstants.BGMTrackConstants.nr_magicStoreMusic },
            { DETrackId.NextRoomsPhotoLabAfterDarkRoom, StringConstants.BGMTrackConstants.nr_photoLabAfterDarkRoom },
            { DETrackId.NextRoomsCorkboard, StringConstants.BGMTrackConstants.nr_corkboard },
            { DETrackId.NextRoomsPhotoLab, StringConstants.BGMTrackConstants.nr_photoLab },
            { DETrackId.NextRoomsMallFirstFloor, StringConstants.BGMTrackConstants.nr_firstFloorMusic },
            { DETrackId.NextRoomsMallSecondFloor, StringConstants.BGMTrackConstants.nr_secondFloorMusic },
            { DETrackId.NextRoomsArcadeStore, StringConstants.BGMTrackConstants.nr_ArcadeMusic },
            { DETrackId.NextRoomsUnderConstruction, StringConstants.BGMTrackConstants.nr_underConstruction },
            { DETrackId.NextRoomsRoomieRoom, StringConstants.BGMTrackConstants.nr_roomieRoom },
            { DETrackId.MazeBGM, StringConstants.BGMTrackConstants.nr_mazeBgm },
            { DETrackId.MazereversedBGM, StringConstants.BGMTrackConstants.nr_mazeReversedBgm },
            { DETrackId.AquariumBGM, StringConstants.BGMTrackConstants.nr_aquariumBgm },
            { DETrackId.PostMallFullScreenSequence, StringConstants.BGMTrackConstants.nr_postNextRoomsFSSBMG },
            { DETrackId.WormHoleBMG, StringConstants.BGMTrackConstants.wormHoleBMG },
            { DETrackId.MineSnifferBGM, StringConstants.BGMTrackConstants.mineSnifferBMG },
            { DETrackId.RodAndReel, StringConstants.BGMTrackConstants.nr_rodAndReelBgm },
            { DETrackId.SlasherFest, StringConstants.BGMTrackConstants.nr_slasherFestBgm },
            { DETrackId.DreamInGauche, StringConstants.BGMTrackConstants.nr_dreamInGaucheBgm },
            { DETrackId.BlueberrySummer, StringConstants.BGMTrackConstants.nr_blueberrySummerBgm },
            { DETrackId.AppleSpring, StringConstants.BGMTrackConstants.nr_appleSpringBgm },
            { DETrackId.WinterMelon, StringConstants.BGMTrackConstants.nr_winterMelonBgm },
            { DETrackId.TowerMainMenu, StringConstants.BGMTrackConstants.the_tower },
            { DETrackId.TowerF1, StringConstants.BGMTrackConstants.tower_f1 },
            { DETrackId.TowerF7, StringConstants.BGMTrackConstants.tower_f7 },
            { DETrackId.EndlessTower, "endless-tower.amp" },
            { DETrackId.SewerEntrance, "sewer-entrance" },
            { DETrackId.SewerTunnels, "sewer-tunnels" },
            { DETrackId.Catacombs, "catacombs" },
            { DETrackId.Abandoned, "abandoned" },
        };

        /// <summary>
        /// Unity calls Awake when the object is loaded or activated, before any Start. Until then
        /// Instance is null or points at an earlier copy, so other scripts that read Instance in
        /// their own Awake depend on script execution order.
        /// </summary>
        public void Awake()
        {
            // A copy whose Awake runs while another live copy is assigned removes itself. The
            // comparison with this means that calling Awake again on the existing instance does
            // not destroy it.
            if (Instance != null && Instance != this)
            {
                // This destroys the whole GameObject, not only this component, so any other
                // components on it go too, and Unity finishes the destruction at the end of the
                // frame. The return skips the assignment, so Instance keeps the first copy.
                Destroy(gameObject);
                return;
            }

            // Reached by the first copy, or after the previous Instance was destroyed, since
            // Unity's overloaded != treats a destroyed object as null.
            Instance = this;
        }

        /// <summary>
        /// Reads each field's value at call time, so a reference changed in the inspector during
        /// play is returned on the next call. Whether the fallback default(DETrackId) from a failed
        /// name lookup has an arm depends on which enum member has the value zero.
        /// </summary>
        public FMODUnity.EventReference GetEventByDEMusicTrack(DETrackId trackId)
        {
            // Each id appears once, so the order of arms does not matter. An id with no arm, such
            // as a newly added enum member or an integer cast to DETrackId, reaches the discard
            // arm and throws ArgumentOutOfRangeException with the id in its message. An arm whose
            // field was never assigned returns that unassigned reference without any error.
            return trackId switch
            {
                DETrackId.ComputerBootup => computerBootup,
                DETrackId.TitleScreenBootup => titleScreen,
                DETrackId.RockyShore => hal_pzl_0_bgm_prologue,
                DETrackId.GoIn => hal_pzl_1_bgm_cave,
                DETrackId.FireCrackling => hal_pzl_6_amb_fireCrackling,
                DETrackId.DeepCave => hal_pzl_8_deadEnd,
                DETrackId.CaveAncientRuins => hal_pzl_2_bgm_ancientRuins,
                DETrackId.CaveNarrowTunnel => hal_pzl_3_bgm_narrowTunnel,
                DETrackId.CaveCrossroads => hal_pzl_4_bgm_crossroads,
                DETrackId.CaveDareToSayMyName => hal_pzl_5_bgm_dareToSayMyName,
                DETrackId.CaveFleetingFace => hal_pzl_6_bgm_fleetingFace,
                DETrackId.HalP7Sanctum => hal_pzl_7_bgm_sanctum,
                DETrackId.P9HanoiAltar => hal_pzl_9_altar,
                DETrackId.SewerEntrance => hal_pzl_3_bgm_narrowTunnel,
                DETrackId.SewerTunnels => hal_pzl_2_bgm_ancientRuins,
                DETrackId.Catacombs => hal_pzl_4_bgm_crossroads,
                DETrackId.Abandoned => closetPopBGM,
                DETrackId.EndlessTower => mazeBelowTowerBGM,
                DETrackId.HalP0TempleIntro => hal_pzl_p0_podiumIntro,
                DETrackId.HalP1Podium => hal_pzl_p1_podium,
                DETrackId.HalA1Scales => hal_pzl_a1_scales,
                DETrackId.HalA2Spells => hal_pzl_a2_spells,
                DETrackId.HalT1HallOfMirrors => hal_pzl_t1_hallOfMirrors,
                DETrackId.HalT2Hourglass => hal_pzl_t2_hourglass,
                DETrackId.HalR1SortBy => hal_pzl_r1_sortBy,
                DETrackId.HalR2About => hal_pzl_r2_about,
                DETrackId.HalR2AboutEnd => hal_pzl_r2_aboutEnd,
                DETrackId.HighPassSnapshot => highPassSnapshot,
                DETrackId.GlitchSnapshot => glitchSnapshot,
                DETrackId.WhiteNoiseAmbient => whiteNoise,
                DETrackId.MazeBGM => nr_mazeScreenSaverMusic,
                DETrackId.MazereversedBGM => nr_mazeScreenSaverReversedMusic,
                DETrackId.HalibutChronolog => hal_chrono_bgm,
                DETrackId.MaximusChronolog => max_chrono_bgm,
                DETrackId.AdminChronolog => admin_chrono_bgm,
                DETrackId.GuppyChronolog => guppy_chrono_bgm,
                DETrackId.MaxPrologueSkyline => max_prologue_skyline,
                DETrackId.EndCredits => endCredits,
                //  Prototype Songs for Next Rooms
                DETrackId.NextRooms_Test => nr_mallMusic,
                DETrackId.NextRoomsLightsOut => nr_lightsOff,
                DETrackId.WormHoleBMG => wormHoleBMG,
                DETrackId.MineSnifferBGM => mineSnifferBMG,
                DETrackId.NextRoomsMainMenu => nr_mainMenu,
                DETrackId.NextRoomsPetStore => nr_petStoreMusic,
                DETrackId.NextRoomsUnderConstruction => nr_underConstructionMusic,
                DETrackId.NextRoomsElevator => nr_elevatorMusic,
                DETrackId.NextRoomsMagicStore => nr_magicStoreMusic,
                DETrackId.NextRoomsArcadeStore => nr_arcadeMusic,
                DETrackId.NextRoomsPhotoLab => nr_photoLabMusic,
                DETrackId.NextRoomsPhotoLabAfterDarkRoom => nr_photoLabAfterDarkRoomMusic,
                DETrackId.NextRoomsCorkboard => nr_corkboardMusic,
                DETrackId.NextRoomsArtStore => nr_artStoreMusic,
                DETrackId.NextRoomsJanitorCloset => nr_janitorClosetMusic,
                DETrackId.NextRoomsVHSStore => nr_vhsStoreMusic,
                DETrackId.NextRoomsMallFirstFloor => nr_firstFloorMusic,
                DETrackId.NextRoomsRoomieRoom => nr_roomieRoom,
                DETrackId.NextRoomsMallSecondFloor => nr_secondFloorMusic,
                DETrackId.MaxCDPlayer => nr_maxCDPlayerMusic,
                DETrackId.FemurCDPlayer => nr_femurCDPlayerMusic,
                DETrackId.BootupSequence => bootupSequence,
                DETrackId.TowerMainMenu => tower_track_mainMenu,
                DETrackId.TowerF1 => tower_track_f1,
                DETrackId.TowerF7 => tower_track_f7,
                DETrackId.AquariumBGM => nr_aquariumMusic,
                DETrackId.PostMallFullScreenSequence => postNextRoomsFSSBMG,
                DETrackId.TerminalEncryptBGM => terminal_encrypt_bgm,
                
                // TV Songs
                DETrackId.RodAndReel => nr_tvRoodAndReel,
                DETrackId.SlasherFest => nr_tvSlasherFest,
                DETrackId.DreamInGauche => nr_tvDreamInGauche,
                DETrackId.BlueberrySummer => nr_tvBlueberrySummer,
                DETrackId.AppleSpring => nr_tvAppleSpring,
                DETrackId.WinterMelon => nr_tvWinterMelon,
                
                DETrackId.GuppyDesktopBGM => gup_desktopTrack,
                _ => throw new ArgumentOutOfRangeException(nameof(trackId), trackId,
                    $"Error - FMODEvents: No match for music track {trackId}"),
            };
        }

        /// <summary>
        /// Does a linear search over the dictionary's values using ordinal, case-sensitive string
        /// equality, so the cost grows with the number of entries. For example, "catacombs" returns
        /// DETrackId.Catacombs, but "Catacombs" matches no value and returns default(DETrackId),
        /// which looks the same as a real match on the enum's zero member.
        /// </summary>
        public DETrackId GetTrackIdByMusicFilename(string musicFilename)
        {
            // When nothing matches, FirstOrDefault gives a default KeyValuePair, whose Key is
            // default(DETrackId). If two entries ever share a name, the one met first in the
            // dictionary's enumeration order wins. A null argument matches nothing unless some
            // stored value is itself null.
            return BGMDictionary.FirstOrDefault(pair => pair.Value == musicFilename).Key;
        }
    }
}
