/*
 * Translates a DEActionSFX enum value into the FMOD EventReference that plays it, so callers can
 * name a sound by the action that triggers it rather than by the audio field. The single extension
 * method switches over the enum and, for each handled value, reads the matching field from
 * FMODEvents.Instance at the moment of the call, so the result reflects whatever that object holds
 * then. Nothing is cached or stored here, and any value without a case raises an exception rather
 * than returning a default event.
 */
using System;
using FMODUnity;

namespace Audio
{
    /// <summary>
    /// C# only allows extension methods to be declared in a static, non-generic class, which is why
    /// this class is static.
    /// </summary>
    public static class DEActionSFXHelper
    {
        /// <summary>
        /// As an extension on DEActionSFX it can be called as someSfx.GetEventByActionSFX(), and
        /// the lookup runs again on every call.
        /// </summary>
        public static EventReference GetEventByActionSFX(this DEActionSFX actionSfx)
        {
            // Declared without a value, so the compiler's definite-assignment check requires every
            // case that falls through to the return to assign it; a new case that forgets the
            // assignment will not compile.
            EventReference eventRef;
            // Case order carries no meaning: every label is a constant, and C# rejects two labels
            // with the same value, so two enum members that share an underlying number cannot both
            // be listed.
            switch (actionSfx)
            {
                case DEActionSFX.PuzzleSuccessAlt:
                    // Every branch reads FMODEvents.Instance directly rather than a local copy, so
                    // if a field on that object is reassigned between calls, the next lookup
                    // returns the new reference.
                    eventRef = FMODEvents.Instance.puzzleSuccessAlt;
                    break;
                case DEActionSFX.PuzzleSuccess:
                    eventRef = FMODEvents.Instance.puzzleSuccess;
                    break;
                case DEActionSFX.MouseDownClick:
                    eventRef = FMODEvents.Instance.mouseDownClick;
                    break;
                case DEActionSFX.MouseUpClick:
                    eventRef = FMODEvents.Instance.mouseUpClick;
                    break;
                case DEActionSFX.AlertWarning:
                    eventRef = FMODEvents.Instance.alertWarning;
                    break;
                case DEActionSFX.ChronologNewEntry:
                    eventRef = FMODEvents.Instance.chronologNewEntry;
                    break;
                case DEActionSFX.WastebinEmpty:
                    eventRef = FMODEvents.Instance.wastebinEmpty;
                    break;
                case DEActionSFX.WastebinRecover:
                    eventRef = FMODEvents.Instance.wastebinRecover;
                    break;
                case DEActionSFX.WastebinToss:
                    eventRef = FMODEvents.Instance.wastebinToss;
                    break;
                // Enum names and field names mostly match in spelling but not in casing, so a
                // search for one spelling may miss the other.
                case DEActionSFX.PizarroSpawn:
                    eventRef = FMODEvents.Instance.pizarroSpawn;
                    break;
                case DEActionSFX.CountdownSpawn:
                    eventRef = FMODEvents.Instance.countdownSpawn;
                    break;
                case DEActionSFX.FAQSpawn:
                    eventRef = FMODEvents.Instance.FAQSpawn;
                    break;
                case DEActionSFX.ShortGlitch:
                    eventRef = FMODEvents.Instance.shortGlitchSound;
                    break;
                // Here the enum name and the field name differ (FullGlitching reads
                // crashSequenceGlitching), so tracing which event a DEActionSFX value plays needs
                // this switch, not a name search.
                case DEActionSFX.FullGlitching:
                    eventRef = FMODEvents.Instance.crashSequenceGlitching;
                    break;
                // Another mismatch: FakeClick reads webSurferNavigate, so renaming either side
                // means updating this line by hand.
                case DEActionSFX.FakeClick:
                    eventRef = FMODEvents.Instance.webSurferNavigate;
                    break;
                case DEActionSFX.ScalesShift:
                    eventRef = FMODEvents.Instance.a1ScalesShift;
                    break;
                case DEActionSFX.ScalesBalance:
                    eventRef = FMODEvents.Instance.a1ScalesBalance;
                    break;
                // SkeletonKey reads halibutRenameSFX; the mapping is fixed only by this line, not
                // by any shared name.
                case DEActionSFX.SkeletonKey:
                    eventRef = FMODEvents.Instance.halibutRenameSFX;
                    break;
                case DEActionSFX.TempleCeilingOpen:
                    eventRef = FMODEvents.Instance.templeCeilingOpen;
                    break;
                case DEActionSFX.TowerIntF1OrbRoomLeftBanner:
                    eventRef = FMODEvents.Instance.tower_int_f1orbRoom_leftbanner;
                    break;
                case DEActionSFX.TowerIntF1OrbRoomRightBanner:
                    eventRef = FMODEvents.Instance.tower_int_f1orbRoom_rightbanner;
                    break;
                case DEActionSFX.TowerIntF1OrbRoomMiddleBanner:
                    eventRef = FMODEvents.Instance.tower_int_f1orbRoom_middlebanner;
                    break;
                case DEActionSFX.TowerIntF1OrbRoomBook:
                    eventRef = FMODEvents.Instance.tower_int_f1orbRoom_book;
                    break;
                case DEActionSFX.TowerIntF1OrbRoomInkBottle:
                    eventRef = FMODEvents.Instance.tower_int_f1orbRoom_inkBottle;
                    break;
                case DEActionSFX.TowerIntF1OrbRoomOrb:
                    eventRef = FMODEvents.Instance.tower_int_f1orbRoom_orb;
                    break;
                case DEActionSFX.TowerIntF1MainHallGate:
                    eventRef = FMODEvents.Instance.tower_int_f1mainHall_gate;
                    break;
                case DEActionSFX.TowerIntF1PortraitRoomPortrait:
                    eventRef = FMODEvents.Instance.tower_int_f1portraitRoom_portrait;
                    break;
                case DEActionSFX.TowerIntF1PortraitRoomLever:
                    // Unlike the other TowerIntF1 entries around it, this field carries the
                    // tower_evt_ prefix rather than tower_int_, so a search on the tower_int_
                    // prefix alone will not find it.
                    eventRef = FMODEvents.Instance.tower_evt_f1portraitRoom_lever;
                    break;
                // OSGlitch1 to OSGlitch4 map in order onto glitch1 to glitch4; OSGlitchCrash,
                // after them, reads crashTone instead.
                case DEActionSFX.OSGlitch1:
                    eventRef = FMODEvents.Instance.glitch1;
                    break;
                case DEActionSFX.OSGlitch2:
                    eventRef = FMODEvents.Instance.glitch2;
                    break;
                case DEActionSFX.OSGlitch3:
                    eventRef = FMODEvents.Instance.glitch3;
                    break;
                case DEActionSFX.OSGlitch4:
                    eventRef = FMODEvents.Instance.glitch4;
                    break;
                case DEActionSFX.OSGlitchCrash:
                    eventRef = FMODEvents.Instance.crashTone;
                    break;
                case DEActionSFX.CaveP1LightUpTorch:
                    eventRef = FMODEvents.Instance.p1lightUpTorch;
                    break;
                case DEActionSFX.TowerMainMenuStart:
                    eventRef = FMODEvents.Instance.tower_mainMenuStartButton;
                    break;
                case DEActionSFX.TowerOutsideMoonTabletInteract:
                    eventRef = FMODEvents.Instance.tower_evt_outside_moonTablet;
                    break;
                case DEActionSFX.TowerOutsideMoonInteract:
                    eventRef = FMODEvents.Instance.tower_evt_outside_moon;
                    break;
                case DEActionSFX.TowerOutsideGateInteract:
                    eventRef = FMODEvents.Instance.tower_evt_outside_gate;
                    break;
                case DEActionSFX.TowerOutsideLeverInteract:
                    eventRef = FMODEvents.Instance.tower_evt_outside_lever;
                    break;
                case DEActionSFX.TowerMainHallNote:
                    eventRef = FMODEvents.Instance.tower_evt_f1mainHall_note;
                    break;
                case DEActionSFX.TowerUIStoryteller:
                    eventRef = FMODEvents.Instance.tower_ui_storyteller;
                    break;
                case DEActionSFX.TowerF7Sword:
                    eventRef = FMODEvents.Instance.tower_evt_f7windowRoom_sword;
                    break;
                case DEActionSFX.TowerF7Gems:
                    eventRef = FMODEvents.Instance.tower_evt_f7windowRoom_gems;
                    break;
                case DEActionSFX.TowerF7Chalice:
                    eventRef = FMODEvents.Instance.tower_evt_f7windowRoom_chalice;
                    break;
                case DEActionSFX.TowerF7Palette:
                    eventRef = FMODEvents.Instance.tower_evt_f7windowRoom_palette;
                    break;
                case DEActionSFX.TowerF7Camera:
                    eventRef = FMODEvents.Instance.tower_evt_f7windowRoom_camera;
                    break;
                case DEActionSFX.TowerF7Medallion:
                    eventRef = FMODEvents.Instance.tower_evt_f7windowRoom_medallion;
                    break;
                case DEActionSFX.NavigateScene:
                    // NavigateScene has no Tower prefix in the enum but reads a tower_evt_ field.
                    eventRef = FMODEvents.Instance.tower_evt_navigate_scene;
                    break;
                case DEActionSFX.GAdminTakeBlackPawn:
                    eventRef = FMODEvents.Instance.gadmin_evt_takeBlackPawn;
                    break;
                case DEActionSFX.TerminalSuccess:
                    eventRef = FMODEvents.Instance.terminalSuccess;
                    break;
                case DEActionSFX.TerminalFailure:
                    eventRef = FMODEvents.Instance.terminalFailure;
                    break;
                // fireCrackling is the lower-case enum member in this switch; it reads
                // hal_pzl_6_amb_fireCrackling, spelled as the field is spelled in FMODEvents.
                case DEActionSFX.fireCrackling:
                    eventRef = FMODEvents.Instance.hal_pzl_6_amb_fireCrackling;
                    break;
                // DECreature reads mazeMonster, another pair whose names do not match.
                case DEActionSFX.DECreature:
                    eventRef = FMODEvents.Instance.mazeMonster;
                    break;
                case DEActionSFX.WrongPassword:
                    eventRef = FMODEvents.Instance.wrongPasswordSubmitted;
                    break;
                case DEActionSFX.GadminAlchemicCircle:
                    eventRef = FMODEvents.Instance.gadmin_evt_alchemicCircleInteract;
                    break;
                case DEActionSFX.GAdminMirrorInteract:
                    eventRef = FMODEvents.Instance.gadmin_evt_mirrorInteract;
                    break;
                case DEActionSFX.GAdminBishopInteract:
                    eventRef = FMODEvents.Instance.gadmin_evt_bishopInteract;
                    break;
                case DEActionSFX.PizarroUninstalling:
                    eventRef = FMODEvents.Instance.pizarroUninstalling;
                    break;
                case DEActionSFX.ScratchTemple:
                    eventRef = FMODEvents.Instance.scratchTemple;
                    break;
                // Reached for any value without a case: a member added to DEActionSFX but not to
                // this switch, or an integer cast to the enum that matches no member, for example
                // (DEActionSFX)9999 when no member has that value. The exception carries the
                // parameter name and the offending value, so the message shows which value went
                // unmapped.
                default:
                    throw new ArgumentOutOfRangeException(nameof(actionSfx), actionSfx, "Non-existing SFX");
            }
            
            // Only reached after a case has assigned eventRef, since the default branch throws
            // instead of breaking out of the switch.
            return eventRef;
        }
    }
}
