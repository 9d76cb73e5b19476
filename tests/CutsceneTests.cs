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
using static Host.BootScene;
using static Tests.ProgressTests;

namespace Tests;

// Cutscenes played on the desktop's director, and the end credits.
public class CutsceneTests
{
    private class CutsceneListener : IDESubscriber<DECutsceneEvent>
    {
        public readonly List<(DECutsceneEventType, DECutscene)> Received = new();
        public void ReceiveMessage(DECutsceneEvent message) => Received.Add((message.EventType, message.Cutscene));
    }

    // A one-second timeline whose clip takes the input away, as the game's cutscenes begin.
    private static TimelineAsset InputLockingTimeline()
    {
        var timeline = ScriptableObject.CreateInstance<TimelineAsset>();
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

            Assert.Same(maxTimeline, director.playableAsset);
            Assert.Equal(DECutsceneState.Playing, CutsceneController.Instance.GetCutsceneState());
            Assert.False(InputController.Instance.GetInputInteractivity());
            Assert.Equal(new[] { (DECutsceneEventType.CutsceneStarted, DECutscene.MaxGuppyIntro) }, events.Received);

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
            CutsceneController.Instance.PlayCutscene(DECutscene.MaxGuppyIntro);
            EngineLoop.RunFrames(5);
            Assert.Empty(events.Received);
            Assert.False(CutsceneController.Instance.IsCutscenePlaying());

            CutsceneController.Instance.PlayCutscene(DECutscene.HalibutGuppyIntro);
            EngineLoop.RunFrames(5);
            CutsceneController.Instance.PauseCutscene();
            var pausedAt = director.time;
            EngineLoop.RunFrames(120);
            Assert.Equal(pausedAt, director.time);
            Assert.Single(events.Received);

            CutsceneController.Instance.ResumeCutscene();
            EngineLoop.RunFrames(5);
            Assert.True(director.time > pausedAt);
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

    // The credits scene: its content and viewport, a final image and an escape prompt, and two credit lines.
    private static void EndCredits(float scrollSpeed, out RectTransform content, out GameObject finalContent, out GameObject escapeLabel,
        Action<EndCreditsController> wire = null)
    {
        var credits = ScriptableObject.CreateInstance<CreditsSO>();
        var section = new CreditsEntry();
        Set(section, "entryType", CreditsEntryType.Section);
        Set(section, "text", "Programming");
        var title = new CreditsEntry();
        Set(title, "entryType", CreditsEntryType.Title);
        Set(title, "text", "Thanks for playing");
        Set(credits, "entries", new List<CreditsEntry> { section, title });
        Set(credits, "baseScrollSpeed", scrollSpeed);
        Set(credits, "initialDelay", 0.5f);
        Set(credits, "endDelay", 0.5f);
        var textPrefab = EngineLoop.MarkAsPrefab(new GameObject("CreditText")).AddComponent<TextMeshProUGUI>();

        RectTransform contentRoot = null;
        GameObject final = null, escape = null;
        NewObject<EndCreditsController>("EndCredits", c =>
        {
            contentRoot = (RectTransform)new GameObject("Content").transform;
            contentRoot.sizeDelta = new Vector2(800, 300);
            var viewport = (RectTransform)new GameObject("Viewport").transform;
            viewport.sizeDelta = new Vector2(800, 200);
            final = new GameObject("FinalContent");
            final.SetActive(false);
            Set(c, "creditsConfig", credits);
            Set(c, "contentRoot", contentRoot);
            Set(c, "viewport", viewport);
            Set(c, "finalContent", final);
            Set(c, "creditsCanvasGroup", c.gameObject.AddComponent<CanvasGroup>());
            escape = new GameObject("EscapeLabel");
            escape.SetActive(false);
            Set(c, "escapeLabel", escape);
            Set(c, "sectionPrefab", (TMP_Text)textPrefab);
            Set(c, "titlePrefab", (TMP_Text)textPrefab);
            wire?.Invoke(c);
        });
        content = contentRoot;
        finalContent = final;
        escapeLabel = escape;
    }

    private static Func<bool> Loaded(DEScene scene)
    {
        var loaded = false;
        SceneManager.RegisterScene(DESceneUtils.GetSceneName(scene), _ => loaded = true);
        return () => loaded;
    }

    [Fact]
    public void EndCreditsScrollTheRollThenOnEscapeMarkTheGameBeatenAndReturnToTheTitleScreen()
    {
        FreshDataFolder();
        EngineLoop.Reset();
        NewSaveData(DEUser.NotSet);
        Run(DESettingsProvider.HAS_BEATEN_GAME.SetNewValue(false));
        var titleLoaded = Loaded(DEScene.TitleScreen);
        NewObject<AudioController>("AudioController", c => c.gameObject.AddComponent<FMODEvents>());
        EndCredits(600, out var content, out var finalContent, out _);

        Assert.True(EngineLoop.RunUntil(() => finalContent.activeSelf, 600));
        Assert.Equal(new[] { "Programming", "Thanks for playing" }, content.GetComponentsInChildren<TMP_Text>().Select(t => t.text));
        Assert.True(content.anchoredPosition.y >= 300 + 200);
        EngineLoop.RunFrames(600, 0.1f);
        Assert.False(titleLoaded());

        Keyboard.current.escapeKey.Press();
        Assert.True(EngineLoop.RunUntil(titleLoaded, 600, 0.1f));
        Assert.True(DESettingsProvider.HAS_BEATEN_GAME.GetValue());
        Assert.Equal(DESceneUtils.GetSceneName(DEScene.TitleScreen), SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void PlayerWhoHasBeatenTheGameCanSkipTheCreditsOnceThePromptShows()
    {
        FreshDataFolder();
        EngineLoop.Reset();
        NewSaveData(DEUser.NotSet);
        Run(DESettingsProvider.HAS_BEATEN_GAME.SetNewValue(true));
        var titleLoaded = Loaded(DEScene.TitleScreen);
        NewObject<AudioController>("AudioController", c => c.gameObject.AddComponent<FMODEvents>());
        var skip = new InputAction("Skip");
        EndCredits(60, out _, out var finalContent, out var escapeLabel, c => Set(c, "skipAction", InputActionReference.Create(skip)));

        Assert.True(EngineLoop.RunUntil(() => escapeLabel.activeSelf, 600));
        skip.Trigger();
        var rolledToTheEnd = false;
        Assert.True(EngineLoop.RunUntil(() => (rolledToTheEnd |= !titleLoaded() && finalContent.activeSelf) || titleLoaded(), 600));
        Assert.False(rolledToTheEnd);
    }
}
