/*
 * Drives the cutscene controller over a real PlayableDirector, and checks how the credits scene
 * scrolls, speeds up, skips and exits. CutsceneDesktop builds the controller with its timeline
 * lists. Each cutscene test subscribes a CutsceneListener to the static DECutsceneObserver and
 * removes it in finally, so the listener cannot receive events from later tests. Credits writes
 * save data and the beaten-game setting, then boots the credits scene. The tests measure how far
 * contentRoot has rolled frame by frame.
 */
using System.Reflection;
using Audio;
using Cutscene;
using Cutscene.EndCredits;
using Cutscene.File;
using DavidFDev.DevConsole;
using DEInput;
using Event;
using OS;
using Progress;
using Settings;
using SODefinitions;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;
using UnityEngine.Timeline;
using Utils;
using Windows;
using Xunit;
using static Host.SceneParts;
using Object = UnityEngine.Object;
using static Host.BootScene;
using static Tests.ProgressTests;

namespace Tests;

// Cutscenes played on the desktop's director, and the end credits.
public class CutsceneTests
{
    /// <summary>
    /// Records each cutscene event as an (event type, cutscene) pair in arrival order, so a test
    /// can compare the whole sequence at once.
    /// </summary>
    private class CutsceneListener : IDESubscriber<DECutsceneEvent>
    {
        public readonly List<(DECutsceneEventType, DECutscene)> Received = new();
        public void ReceiveMessage(DECutsceneEvent message) => Received.Add((message.EventType, message.Cutscene));
    }

    // A one-second timeline whose clip takes the input away, as the game's cutscenes begin.
    private static TimelineAsset InputLockingTimeline()
    {
        var timeline = ScriptableObject.CreateInstance<TimelineAsset>();
        // One track with a single one-second SetInputInteractionAsset clip. Each call returns a
        // new asset, so Assert.Same can tell which list's timeline the director received.
        timeline.CreateTrack<PlayableTrack>().CreateClip<SetInputInteractionAsset>().duration = 1;
        return timeline;
    }

    // The desktop's cutscene controller with its director, the input controller and the taskbar the clips reach.
    private static PlayableDirector CutsceneDesktop(params (string list, DECutscene id, PlayableAsset asset)[] timelines)
    {
        NewObject<InputController>("InputController");
        NewObject<DEWindowManager>("DEWindowManager");
        NewObject<TaskbarController>("Taskbar");
        PlayableDirector director = null;
        NewObject<CutsceneController>("CutsceneController", c =>
        {
            director = c.gameObject.AddComponent<PlayableDirector>();
            Set(c, "playableDirector", director);
            // The tuples are grouped by list name. Each group becomes a list of DECutsceneTimeline
            // set on the controller field of that name, so entries that share a list name share
            // one list.
            foreach (var group in timelines.GroupBy(t => t.list))
                Set(c, group.Key, group.Select(t => new DECutsceneTimeline { cutsceneId = t.id, playableAsset = t.asset }).ToList());
        });
        EngineLoop.Step();
        return director;
    }

    [Fact]
    public void PlayCutsceneCommandPlaysTheUsersTimelineAndGivesTheInputBackAtItsEnd()
    {
        FreshDataFolder();
        EngineLoop.Reset();
        NewSaveData(DEUser.Maximus);
        var maxTimeline = InputLockingTimeline();
        var director = CutsceneDesktop(("generalCutsceneTimelines", DECutscene.MaxGuppyIntro, InputLockingTimeline()),
            ("maxCutsceneTimelines", DECutscene.MaxGuppyIntro, maxTimeline));
        var events = new CutsceneListener();
        DECutsceneObserver.Instance.AddSubscriber(events);
        try
        {
            Assert.True(DevConsole.RunCommand("play-cutscene MaxGuppyIntro"));
            EngineLoop.RunFrames(5);

            // Maximus has MaxGuppyIntro in both the general list and his own. The director holding
            // maxTimeline shows that the user's own list is the one chosen.
            Assert.Same(maxTimeline, director.playableAsset);
            Assert.Equal(DECutsceneState.Playing, CutsceneController.Instance.GetCutsceneState());
            Assert.False(InputController.Instance.GetInputInteractivity());
            Assert.Equal(new[] { (DECutsceneEventType.CutsceneStarted, DECutscene.MaxGuppyIntro) }, events.Received);

            // The clip lasts one second; up to 120 more frames are allowed for the finished event
            // to arrive.
            Assert.True(EngineLoop.RunUntil(() => events.Received.Count == 2, 120));
            Assert.Equal((DECutsceneEventType.CutsceneFinished, DECutscene.MaxGuppyIntro), events.Received[1]);
            Assert.True(InputController.Instance.GetInputInteractivity());
            Assert.False(CutsceneController.Instance.IsCutscenePlaying());
            Assert.Equal(DECutsceneState.Stopped, CutsceneController.Instance.GetCutsceneState());
        }
        finally
        {
            DECutsceneObserver.Instance.DeleteSubscriber(events);
        }
    }

    [Fact]
    public void CutsceneMissingForTheUserPlaysNothingAndAPausedOneHoldsUntilResumedOrStopped()
    {
        FreshDataFolder();
        EngineLoop.Reset();
        NewSaveData(DEUser.Halibut);
        var director = CutsceneDesktop(("generalCutsceneTimelines", DECutscene.MaxGuppyIntro, InputLockingTimeline()),
            ("halibutCutsceneTimelines", DECutscene.HalibutGuppyIntro, InputLockingTimeline()));
        var events = new CutsceneListener();
        DECutsceneObserver.Instance.AddSubscriber(events);
        try
        {
            // The general list holds MaxGuppyIntro, yet for Halibut the test expects no start
            // event and nothing playing, because his own list lacks it.
            CutsceneController.Instance.PlayCutscene(DECutscene.MaxGuppyIntro);
            EngineLoop.RunFrames(5);
            Assert.Empty(events.Received);
            Assert.False(CutsceneController.Instance.IsCutscenePlaying());

            CutsceneController.Instance.PlayCutscene(DECutscene.HalibutGuppyIntro);
            EngineLoop.RunFrames(5);
            CutsceneController.Instance.PauseCutscene();
            var pausedAt = director.time;
            EngineLoop.RunFrames(120);
            // While paused, 120 frames leave director.time unchanged and send no finished event.
            // The single event so far is CutsceneStarted.
            Assert.Equal(pausedAt, director.time);
            Assert.Single(events.Received);

            CutsceneController.Instance.ResumeCutscene();
            EngineLoop.RunFrames(5);
            Assert.True(director.time > pausedAt);
            // No frame runs between StopCutscene and the checks, so the finished event, the
            // restored input and the cleared playable asset must all happen within the call.
            CutsceneController.Instance.StopCutscene();

            Assert.Equal((DECutsceneEventType.CutsceneFinished, DECutscene.HalibutGuppyIntro), events.Received[1]);
            Assert.True(InputController.Instance.GetInputInteractivity());
            Assert.Null(director.playableAsset);
        }
        finally
        {
            DECutsceneObserver.Instance.DeleteSubscriber(events);
        }
    }

    // Boots the credits scene as the host builds it (a roll of two lines), with the save data of a game beaten before or not.
    private static EndCreditsController Credits(bool hasBeatenGame)
    {
        FreshDataFolder();
        EngineLoop.Reset();
        NewSaveData(DEUser.NotSet);
        // The beaten-game value is stored before the boot, so it is in place when the credits
        // scene starts.
        Run(DESettingsProvider.HAS_BEATEN_GAME.SetNewValue(hasBeatenGame));
        Assert.True(Boot(DEScene.Credits));
        return Object.FindObjectOfType<EndCreditsController>();
    }

    private static bool InTitleScreen() => SceneManager.GetActiveScene().name == DESceneUtils.GetSceneName(DEScene.TitleScreen);

    [Fact]
    public void EndCreditsScrollTheRollThenOnEscapeMarkTheGameBeatenAndReturnToTheTitleScreen()
    {
        var credits = Credits(hasBeatenGame: false);
        var content = (RectTransform)credits.transform.Find("contentRoot");
        var finalContent = credits.transform.Find("finalContent").gameObject;

        // Waits up to 600 frames for the final content to appear, then checks that the roll built
        // exactly two text lines, in this order.
        Assert.True(EngineLoop.RunUntil(() => finalContent.activeSelf, 600, 0.1f));
        Assert.Equal(new[] { "Programming", "Thanks for playing" }, content.GetComponentsInChildren<TMP_Text>().Select(t => t.text));
        Assert.True(content.anchoredPosition.y >= 300 + 200);
        // 600 more frames pass without a scene change, so reaching the end does not leave the
        // credits on its own. The escape press below does leave, and it also stores the
        // beaten-game setting.
        EngineLoop.RunFrames(600, 0.1f);
        Assert.False(InTitleScreen());

        Keyboard.current.escapeKey.Press();
        Assert.True(EngineLoop.RunUntil(InTitleScreen, 600, 0.1f));
        Assert.True(DESettingsProvider.HAS_BEATEN_GAME.GetValue());
    }

    [Fact]
    public void HoldingSpaceRollsTheCreditsFourTimesAsFast()
    {
        var credits = Credits(hasBeatenGame: false);
        var content = (RectTransform)credits.transform.Find("contentRoot");
        EngineLoop.RunFrames(10, 0.1f);
        // Returns how far contentRoot's y rose over five frames, so the same five-frame window can
        // be compared with and without space held.
        float Rolled()
        {
            var from = content.anchoredPosition.y;
            EngineLoop.RunFrames(5, 0.1f);
            return content.anchoredPosition.y - from;
        }

        var normal = Rolled();
        Assert.True(normal > 0);
        Keyboard.current[Key.Space].Press();
        // With space held, the same five frames must roll four times as far, compared to three
        // decimal places. After release, the distance must fall back to the normal amount.
        Assert.Equal(4 * normal, Rolled(), 3);
        Keyboard.current[Key.Space].Release();
        Assert.Equal(normal, Rolled(), 3);
    }

    [Fact]
    public void PlayerWhoHasBeatenTheGameCanSkipTheCreditsOnceThePromptShows()
    {
        var credits = Credits(hasBeatenGame: true);
        var finalContent = credits.transform.Find("finalContent").gameObject;
        var escapeLabel = credits.transform.Find("escapeLabel").gameObject;
        // Reads the controller's private skipAction field by reflection, so the test can trigger
        // the skip directly instead of pressing a bound key.
        var skip = (InputActionReference)typeof(EndCreditsController).GetField("skipAction", BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(credits);

        Assert.True(EngineLoop.RunUntil(() => escapeLabel.activeSelf, 600));
        skip.action.Trigger();
        var rolledToTheEnd = false;
        // The predicate sets rolledToTheEnd on any frame where the final content shows before the
        // title screen loads, and that also ends the wait early. Otherwise the wait ends when the
        // title screen loads. The test passes only if the skip reached the title screen without
        // the final content ever showing.
        Assert.True(EngineLoop.RunUntil(() => (rolledToTheEnd |= !InTitleScreen() && finalContent.activeSelf) || InTitleScreen(), 600));
        Assert.False(rolledToTheEnd);
    }
}
