/*
 * Checks event sequences run by EventManager, and the GlobalEventBus itself. The constructor wires
 * a scene without loading it: a player with MovementController, a fade panel, a cutscene, a
 * dialogue manager and visualizer, a shop UI, clickable buttons on a 1920 by 1080 canvas, and the
 * "intro" sequence, whose child objects hold in order a wait, a fade, a cutscene, a count wait fed
 * by the Count button, a parallel pair of waits, a random choice of two, a dialogue and an
 * open-shop step. Each test adds any sequences of its own, loads the scene, invokes a sequence id
 * with the player as payload and compares the log.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static SceneWiring;

public class EventTests
{
    /// <summary>
    /// The canvas at (960, 540) plus the Count button's anchored (-800, -450) puts its centre at
    /// (160, 90); the shop panel at the canvas centre plus the Close button's (300, 250) gives
    /// (1260, 790).
    /// </summary>
    private static readonly Vector2 CountPos = new Vector2(160, 90);
    private static readonly Vector2 ClosePos = new Vector2(1260, 790);

    /// <summary>
    /// Note appends " (free)" when the player is not locked, so an exact match on an entry also
    /// proves the lock held at that moment.
    /// </summary>
    private readonly List<string> log = new List<string>();
    private readonly GameObject player;
    private readonly EventManager manager;
    private readonly EventSequence intro;
    private readonly FadePanel fadePanel;
    private readonly CutsceneManager cutscene;
    private readonly DialogueManager dialogues;
    private readonly ShopUI shopUI;
    /// <summary>
    /// Time.time when the random step's chosen child ran.
    /// </summary>
    private float randomTime;

    public EventTests()
    {
        EngineHost.NewScene();
        GlobalEventBus.Clear();

        player = new GameObject("Player");
        player.AddComponent<MovementController>().settings = EngineHost.CreateAsset<MovementSettings>();
        manager = new GameObject("EventManager").AddComponent<EventManager>();
        fadePanel = new GameObject("Fade").AddComponent<FadePanel>();
        cutscene = new GameObject("Cutscene").AddComponent<CutsceneManager>();
        Set(cutscene, "length", 0.2f);

        var canvas = Rect("Canvas", null, new Vector2(960, 540), new Vector2(1920, 1080));
        canvas.gameObject.AddComponent<Canvas>();
        canvas.gameObject.AddComponent<GraphicRaycaster>();
        var countButton = Rect("Count", canvas, new Vector2(-800, -450), new Vector2(100, 60)).gameObject.AddComponent<Button>();

        var visualizer = new GameObject("DialoguePanel").AddComponent<DialogueVisualizer>();
        visualizer.nameText = Rect("Name", canvas, Vector2.zero, Vector2.zero).gameObject.AddComponent<TextMeshProUGUI>();
        visualizer.dialogueText = Rect("Text", canvas, Vector2.zero, Vector2.zero).gameObject.AddComponent<TextMeshProUGUI>();
        visualizer.soundP = visualizer.gameObject.AddComponent<SoundPlayer>();
        Set(visualizer.soundP, "audioSource", visualizer.gameObject.AddComponent<AudioSource>());
        dialogues = new GameObject("Dialogues").AddComponent<DialogueManager>();
        dialogues.visualizer = visualizer;
        dialogues.OnDialogueStarted += (d, who) => Note("dialogue");
        dialogues.OnDialogueComplete += d => log.Add("dialogueEnd");

        var shopkeeper = new GameObject("Shopkeeper").AddComponent<Shopkeeper>();
        var panel = Rect("ShopPanel", canvas, Vector2.zero, new Vector2(800, 600));
        shopUI = new GameObject("ShopUI").AddComponent<ShopUI>();
        shopUI.panelRoot = panel.gameObject;
        shopUI.gridParent = Rect("Grid", panel, Vector2.zero, new Vector2(600, 400));
        shopUI.shopItemPrefab = EngineHost.CreatePrefab("ShopItem", typeof(RectTransform), typeof(ShopItemUI));
        shopUI.OnShowShop.AddListener(() => Note("shop"));
        Rect("Close", panel, new Vector2(300, 250), new Vector2(60, 60)).gameObject.AddComponent<Button>().onClick.AddListener(shopUI.CloseShop);

        intro = new GameObject("Intro").AddComponent<EventSequence>();
        intro.sequenceId = "intro";
        // This action sits on the sequence's own object; the intro test expects its "invoke" entry
        // during the bus call itself, ahead of every child step.
        intro.gameObject.AddComponent<UnityEventAction>().onInvoke.AddListener(() => Note("invoke"));
        Child<WaitAction>(intro.transform).seconds = 0.3f;
        Fade(intro.transform);
        var cut = Child<CutsceneAction>(intro.transform);
        Set(cut, "cutscene", cutscene);
        Set(cut, "waitAfter", 0.1f);
        var count = Child<CountWaitAction>(intro.transform);
        Set(count, "needCount", 2);
        Set(count, "waitAfter", 0.1f);
        // Each click on Count adds one, and the count step waits for two.
        countButton.onClick.AddListener(() => count.AddCount(1));
        var parallel = Child<ParallelAction>(intro.transform);
        Child<WaitAction>(parallel.transform).seconds = 0.2f;
        Child<WaitAction>(parallel.transform).seconds = 0.6f;
        var random = Child<RandomAction>(intro.transform);
        foreach (string name in new[] { "A", "B" })
        {
            // name is declared inside the loop, so each listener logs its own letter.
            Child<UnityEventAction>(random.transform).onInvoke.AddListener(() => { Note(name); randomTime = Time.time; });
        }
        // Two speakerless replicas at 100 chars/s; the tests press E to move past each.
        Child<StartDialogueAction>(intro.transform).dialogue = EngineHost.CreateAsset<DialogueSO>(d => d.replicas = new List<DialogueSO.Replica>
        {
            new DialogueSO.Replica { text = "Hello", charsPerSecond = 100f },
            new DialogueSO.Replica { text = "Bye", charsPerSecond = 100f }
        });
        var openShop = Child<OpenShopAction>(intro.transform);
        openShop.shopkeeper = shopkeeper;
        openShop.shopUI = shopUI;
    }

    [Fact]
    public void IntroRunsEveryStepInOrderWithThePlayerLocked()
    {
        EngineHost.LoadScene();
        GlobalEventBus.Invoke("intro", player);
        Assert.Equal(new[] { "invoke" }, log);

        // 0.3 s wait, then 0.3 s of fade
        RunUntil(() => cutscene.isActive);
        Assert.InRange(Time.time, 0.6f, 0.8f);
        Assert.Equal(new[] { "invoke", "fade", "fadeEnd" }, log);

        // The 0.2 s cutscene and its 0.1 s wait end within this second and log nothing; the count
        // step then blocks until two clicks.
        EngineHost.Run(1f);
        Assert.Equal(3, log.Count);
        EngineHost.Click(CountPos);
        EngineHost.Click(CountPos);
        // Two clicks meet needCount; the count's 0.1 s plus the parallel's 0.6 s longest wait
        // gives the 0.7 s expected before the random child.
        float counted = Time.time;

        RunUntil(() => dialogues.IsPlaying());
        // exactly one random child; it starts after the count's 0.1 s and the longer parallel wait
        Assert.Equal(5, log.Count);
        Assert.Contains(log[3], new[] { "A", "B" });
        Assert.Equal("dialogue", log[4]);
        Assert.InRange(randomTime - counted, 0.7f, 0.9f);

        // The first E moves from Hello to Bye without logging; the second ends the dialogue, after
        // which the shop opens with the player still locked.
        EngineHost.Run(0.3f);
        EngineHost.PressKey(KeyCode.E);
        EngineHost.Run(0.3f);
        Assert.Equal(5, log.Count);
        EngineHost.PressKey(KeyCode.E);
        EngineHost.Run(0.5f);
        Assert.Equal(new[] { "dialogueEnd", "shop" }, log.GetRange(5, log.Count - 5));
        Assert.True(shopUI.panelRoot.activeSelf);
        Assert.True(Locked());

        // The click lands on Close, whose listener closes the shop; the sequence is then over and
        // the player free.
        EngineHost.Click(ClosePos);
        EngineHost.Step();
        Assert.False(shopUI.panelRoot.activeSelf);
        Assert.False(Locked());
    }

    [Fact]
    public void CancelDuringTheDialogueStopsItAndRunsNoLaterStep()
    {
        EngineHost.LoadScene();
        GlobalEventBus.Invoke("intro", player);
        // These clicks come before the count step starts; the test relies on them still counting,
        // or the dialogue would never play.
        EngineHost.Click(CountPos);
        EngineHost.Click(CountPos);
        RunUntil(() => dialogues.IsPlaying());

        // Cancelling while the dialogue shows must stop it without raising its end, skip the shop
        // and release the player.
        manager.CancelSequence(intro);
        EngineHost.Run(1f);
        Assert.False(dialogues.IsPlaying());
        Assert.DoesNotContain("dialogueEnd", log);
        Assert.DoesNotContain("shop", log);
        Assert.False(Locked());
    }

    [Fact]
    public void CancelDuringAParallelClosesItsShop()
    {
        var market = new GameObject("Market").AddComponent<EventSequence>();
        market.sequenceId = "market";
        var parallel = Child<ParallelAction>(market.transform);
        var open = Child<OpenShopAction>(parallel.transform);
        open.shopkeeper = intro.GetComponentInChildren<OpenShopAction>().shopkeeper;
        open.shopUI = shopUI;
        Child<WaitAction>(parallel.transform).seconds = 5f;
        EngineHost.LoadScene();

        // "closed" without the free tag shows that the shop closes before the player is released.
        GlobalEventBus.Subscribe("Shop_Closed", _ => Note("closed"));
        GlobalEventBus.Invoke("market", player);
        EngineHost.Run(0.2f);
        // The 5 s wait keeps the parallel running, so cancelling it must close the shop its other
        // child opened.
        manager.CancelSequence(market);
        EngineHost.Run(0.2f);
        Assert.Equal(new[] { "shop", "closed" }, log);
        Assert.False(Locked());
    }

    [Fact]
    public void StepPastTheTimeoutIsStoppedAndTheNextRuns()
    {
        // The 5 s wait on the sequence's own object outlasts the 0.5 s timeout: nothing is logged
        // at 0.4 s, and by 0.6 s it was stopped and the next step ran with the player still
        // locked.
        Set(manager, "stepTimeout", 0.5f);
        var timed = new GameObject("Timed").AddComponent<EventSequence>();
        timed.sequenceId = "timed";
        timed.gameObject.AddComponent<WaitAction>().seconds = 5f;
        Child<UnityEventAction>(timed.transform).onInvoke.AddListener(() => Note("next"));
        EngineHost.LoadScene();

        GlobalEventBus.Invoke("timed", player);
        EngineHost.Run(0.4f);
        Assert.Empty(log);
        EngineHost.Run(0.2f);
        Assert.Equal(new[] { "next" }, log);
        Assert.False(Locked());
    }

    [Fact]
    public void SecondRunOfAFadeWaitsAndFiresBothEventsAgain()
    {
        var again = new GameObject("FadeTwice").AddComponent<EventSequence>();
        again.sequenceId = "fade";
        Fade(again.transform);
        Child<UnityEventAction>(again.transform).onInvoke.AddListener(() => Note("done"));
        EngineHost.LoadScene();

        var expected = new List<string>();
        // Each run: after 0.2 s the 0.1 s fade-in has raised onFade; after 0.5 s more the whole
        // 0.3 s fade and the last step are done. The second run must repeat this exactly.
        for (int run = 0; run < 2; run++)
        {
            GlobalEventBus.Invoke("fade", player);
            EngineHost.Run(0.2f);
            expected.Add("fade");
            Assert.Equal(expected, log);
            EngineHost.Run(0.5f);
            expected.AddRange(new[] { "fadeEnd", "done" });
            Assert.Equal(expected, log);
        }
    }

    [Fact]
    public void TypedSubscribersGetOnlyTheirPayloadTypeUntilUnsubscribed()
    {
        var got = new List<object>();
        Action<string> onText = s => got.Add("text:" + s);
        GlobalEventBus.Subscribe<string>("e", onText);
        GlobalEventBus.Subscribe<int>("e", i => got.Add(i));

        // A payload reaches only subscribers of its type; with no payload the string subscriber
        // still runs with null, giving "text:", and the int subscriber does not.
        GlobalEventBus.Invoke("e", "hi");
        GlobalEventBus.Invoke("e", 7);
        GlobalEventBus.Invoke("e");
        Assert.Equal(new object[] { "text:hi", 7, "text:" }, got);

        GlobalEventBus.Unsubscribe<string>("e", onText);
        GlobalEventBus.Invoke("e", "again");
        Assert.Equal(3, got.Count);

        // One callback on two events, and twice on one: each unsubscribe removes one.
        GlobalEventBus.Subscribe<string>("e", onText);
        GlobalEventBus.Subscribe<string>("f", onText);
        GlobalEventBus.Subscribe<string>("f", onText);
        GlobalEventBus.Unsubscribe<string>("e", onText);
        GlobalEventBus.Unsubscribe<string>("f", onText);
        GlobalEventBus.Invoke("e", "x");
        GlobalEventBus.Invoke("f", "y");
        // The second f subscription is removed only now, so "z" reaches nobody; of x, y and z only
        // y arrived, and once.
        GlobalEventBus.Unsubscribe<string>("f", onText);
        GlobalEventBus.Invoke("f", "z");
        Assert.Equal(new object[] { "text:hi", 7, "text:", "text:y" }, got);
    }

    [Fact]
    public void ThrowingHandlerIsLoggedAndClearDropsEverySubscriber()
    {
        var errors = new List<string>();
        Application.LogCallback onLog = (condition, stack, type) =>
        {
            if (type == LogType.Exception) errors.Add(condition);
        };
        Application.logMessageReceived += onLog;
        try
        {
            // The handler's exception must not escape Invoke; it is expected to arrive as a single
            // Exception log whose message includes the payload.
            GlobalEventBus.Subscribe("boom", payload => throw new InvalidOperationException("bad " + payload));
            GlobalEventBus.Invoke("boom", 1);
            Assert.Single(errors);
            Assert.Contains("bad 1", errors[0]);

            // After Clear the throwing handler is gone, so no second error is logged.
            GlobalEventBus.Clear();
            GlobalEventBus.Invoke("boom", 2);
            Assert.Single(errors);
        }
        finally
        {
            // Removed in finally so that a failed assertion does not leave the handler on the
            // static event for later tests.
            Application.logMessageReceived -= onLog;
        }
    }

    private void Note(string what)
    {
        log.Add(Locked() ? what : what + " (free)");
    }

    /// <summary>
    /// Reads MovementController's private isLocked field by reflection; renaming that field breaks
    /// every lock check here.
    /// </summary>
    private bool Locked()
    {
        var movement = player.GetComponent<MovementController>();
        return (bool)typeof(MovementController).GetField("isLocked", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(movement);
    }

    /// <summary>
    /// 0.1 s in, 0.1 s dark and 0.1 s out make 0.3 s per fade, with "fade" logged at onFade and
    /// "fadeEnd" at onFadeEnd.
    /// </summary>
    private void Fade(Transform sequence)
    {
        var fade = Child<FadeAction>(sequence);
        Set(fade, "fadeControl", fadePanel);
        Set(fade, "fadeInTime", 0.1f);
        Set(fade, "darkTime", 0.1f);
        Set(fade, "fadeOutTime", 0.1f);
        fade.onFade.AddListener(() => Note("fade"));
        fade.onFadeEnd.AddListener(() => Note("fadeEnd"));
    }

    /// <summary>
    /// Plain objects named after the component type; SetParent appends, so children keep the order
    /// of these calls.
    /// </summary>
    private static T Child<T>(Transform parent) where T : Component
    {
        var go = new GameObject(typeof(T).Name);
        go.transform.SetParent(parent);
        return go.AddComponent<T>();
    }

    /// <summary>
    /// The parent is set before anchoredPosition so the position is taken relative to the parent;
    /// set the other way round, SetParent would keep the world position and shift the local one.
    /// </summary>
    private static RectTransform Rect(string name, Transform parent, Vector2 position, Vector2 size)
    {
        var rect = new GameObject(name, typeof(RectTransform)).GetComponent<RectTransform>();
        if (parent != null) rect.SetParent(parent);
        rect.anchoredPosition = position;
        rect.sizeDelta = size;
        return rect;
    }

    /// <summary>
    /// Steps at most 600 frames, then fails if the condition still does not hold, so a stalled
    /// sequence fails the test instead of hanging it.
    /// </summary>
    private static void RunUntil(Func<bool> done)
    {
        for (int i = 0; i < 600 && !done(); i++) EngineHost.Step();
        Assert.True(done());
    }
}
