/*
 * Checks dialogue playback end to end. The constructor builds a fresh scene: a player with
 * MovementController, and one DialogueSystem object holding DialogueManager, DialogueVisualizer, a
 * SoundPlayer wired to an AudioSource, and a panel with name, text and avatar children. It then
 * loads the scene and creates the speaker Mira. Each test starts dialogues with PlayDialogue,
 * drives time and input through EngineHost and HandleButtonClick, and asserts on the widgets, the
 * manager's events and state, and whether the player can move. Line subscribes each replica's
 * finish event on the bus, so busEvents shows which replicas have finished, in order.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static SceneWiring;

public class DialogueTests
{
    readonly DialogueManager manager;
    readonly DialogueVisualizer vis;
    readonly MovementController player;
    readonly AudioSource audio;
    readonly AudioClip clip = new AudioClip();
    readonly Sprite neutral = new Sprite(), happy = new Sprite();
    readonly CharacterSO mira;
    /// <summary>
    /// Finish-event names in firing order, filled only by the bus subscriptions Line makes; an
    /// empty list means no replica with an event has finished yet.
    /// </summary>
    readonly List<string> busEvents = new List<string>();

    public DialogueTests()
    {
        // xUnit builds a new instance for each test; resetting the scene and clearing the bus here
        // keeps one test's objects and Line subscriptions out of the next.
        EngineHost.NewScene();
        GlobalEventBus.Clear();

        var p = new GameObject("Player");
        p.AddComponent<Rigidbody>().drag = 5f;
        player = p.AddComponent<MovementController>();
        player.settings = EngineHost.CreateAsset<MovementSettings>();

        var sys = new GameObject("DialogueSystem");
        manager = sys.AddComponent<DialogueManager>();
        vis = sys.AddComponent<DialogueVisualizer>();
        manager.visualizer = vis;
        var sound = sys.AddComponent<SoundPlayer>();
        audio = sys.AddComponent<AudioSource>();
        Set(sound, "audioSource", audio);
        Set(sound, "clip", clip);
        vis.soundP = sound;
        // A replica whose charsPerSecond is 0 is expected to type at this rate, which the first
        // test measures.
        vis.defaultCharsPerSecond = 20f;

        var panel = new GameObject("Panel", typeof(RectTransform));
        panel.transform.SetParent(sys.transform);
        vis.dialoguePanel = panel.AddComponent<CanvasGroup>();
        vis.nameText = Child<TextMeshProUGUI>(panel, "Name");
        vis.dialogueText = Child<TextMeshProUGUI>(panel, "Text");
        vis.avatarImage = Child<Image>(panel, "Avatar");
        // The scene is loaded only once every reference above is assigned; Mira is an asset and is
        // made afterwards.
        EngineHost.LoadScene();

        // Mira has avatars for neutral and happy only, so an angry line finds no sprite; her green
        // colour and font are checked on both text widgets.
        mira = EngineHost.CreateAsset<CharacterSO>(c =>
        {
            c.characterName = "Mira";
            c.font = new TMP_FontAsset();
            c.textColor = Color.green;
            c.avatars.Add(new CharacterSO.AvatarEntry { emotion = "neutral", sprite = neutral });
            c.avatars.Add(new CharacterSO.AvatarEntry { emotion = "happy", sprite = happy });
        });
    }

    [Fact]
    public void PlaysTypedRepliesLockingThePlayer()
    {
        // The first line types at 10 chars/s and raises Dlg.First; the second has 0 chars/s, so it
        // uses the visualizer's 20, and raises Dlg.Second.
        var dlg = Dialogue(Line("Hello there", "neutral", 10f, "Dlg.First"), Line("See you at the farm", "happy", 0f, "Dlg.Second"));
        var npc = new GameObject("Npc");
        object startedWith = null;
        var completed = new List<DialogueSO>();
        manager.OnDialogueStarted += (d, who) => startedWith = (d, who);
        manager.OnDialogueComplete += completed.Add;

        manager.PlayDialogue(dlg, npc);
        // Movement input is given while the dialogue plays; the player's x staying at 0 below
        // shows that the dialogue locks it.
        player.SetInput(new Vector2(1f, 0f));
        EngineHost.Run(0.3f);

        Assert.Equal((dlg, npc), startedWith);
        Assert.True(vis.dialoguePanel.gameObject.activeSelf);
        Assert.Equal(1f, vis.dialoguePanel.alpha);
        Assert.Equal(dlg, manager.CurrentDialogue);
        Assert.Equal(0f, player.transform.position.x, 3);
        // 10 chars/s: about three characters after 0.3 s.
        Assert.InRange(vis.dialogueText.text.Length, 2, 5);
        // xUnit's StartsWith takes the expected start first, so this checks that the typed text is
        // a prefix of the full line, not the reverse.
        Assert.StartsWith(vis.dialogueText.text, "Hello there");
        Assert.Equal("Mira", vis.nameText.text);
        Assert.Equal(Color.green, vis.nameText.color);
        Assert.Equal(Color.green, vis.dialogueText.color);
        Assert.Same(mira.font, vis.dialogueText.font);
        Assert.Same(neutral, vis.avatarImage.sprite);
        Assert.True(vis.avatarImage.enabled);

        // Eleven characters at 10 chars/s need 1.1 s, so after 1.8 s in all the line is complete;
        // it still waits for the player, so no bus event has fired.
        EngineHost.Run(1.5f);
        Assert.Equal("Hello there", vis.dialogueText.text);
        Assert.Empty(busEvents);
        // E plus one Step finishes the first replica: Dlg.First fires and the second replica's
        // happy avatar is shown.
        EngineHost.PressKey(KeyCode.E);
        EngineHost.Step();
        Assert.Equal(new[] { "Dlg.First" }, busEvents);
        Assert.Same(happy, vis.avatarImage.sprite);
        EngineHost.Run(0.3f);
        // charsPerSecond 0 falls back to the visualizer's 20 chars/s.
        Assert.InRange(vis.dialogueText.text.Length, 5, 8);

        // Nineteen characters at 20 chars/s take about 0.95 s, so the line is complete and this
        // click ends the last replica and with it the dialogue.
        EngineHost.Run(1.5f);
        vis.HandleButtonClick();
        EngineHost.Run(0.1f);
        // Ending raises the last finish event, hides the panel, reports the dialogue once through
        // OnDialogueComplete, clears CurrentDialogue and frees the player.
        Assert.Equal(new[] { "Dlg.First", "Dlg.Second" }, busEvents);
        Assert.False(vis.dialoguePanel.gameObject.activeSelf);
        Assert.Equal(new[] { dlg }, completed);
        Assert.False(manager.IsPlaying());
        Assert.Null(manager.CurrentDialogue);
        player.SetInput(new Vector2(1f, 0f));
        EngineHost.Run(0.5f);
        Assert.True(player.transform.position.x > 0.1f);
    }

    [Fact]
    public void SpaceShowsTheWholeLineAndAClickFinishesThenAdvances()
    {
        // About two of the 19 characters are typed after 0.2 s; Space must show the rest at once,
        // and by then the clip has been played exactly once.
        manager.PlayDialogue(Dialogue(Line("A long line to type", "neutral", 10f, null), Line("Second line here", "neutral", 10f, null)));
        EngineHost.Run(0.2f);
        EngineHost.PressKey(KeyCode.Space);
        Assert.Equal("A long line to type", vis.dialogueText.text);
        Assert.Equal(new[] { clip }, audio.playedClips);
        EngineHost.Run(0.5f);
        Assert.Equal("A long line to type", vis.dialogueText.text);

        // The first click advances to the second line; after 0.2 s that line is only partly typed,
        // so the second click completes it instead of advancing.
        vis.HandleButtonClick();
        EngineHost.Run(0.2f);
        vis.HandleButtonClick();
        Assert.Equal("Second line here", vis.dialogueText.text);
        EngineHost.Run(0.5f);
        Assert.Equal("Second line here", vis.dialogueText.text);
        // A complete last line keeps the dialogue playing until a third click ends it.
        Assert.True(manager.IsPlaying());
        vis.HandleButtonClick();
        EngineHost.Run(0.1f);
        Assert.False(manager.IsPlaying());
    }

    [Fact]
    public void ReplicaNotWaitingForPlayerMovesOnAfterItsPostDelay()
    {
        // With waitForPlayer off the replica moves on by itself postDelay seconds after it is
        // done; "Hi" at 20 chars/s is typed within about 0.1 s.
        var first = Line("Hi", "neutral", 0f, "Dlg.First");
        first.waitForPlayer = false;
        first.postDelay = 0.5f;
        manager.PlayDialogue(Dialogue(first, Line("Next", "neutral", 0f, null)));

        // At 0.4 s the delay has not run out; by 0.8 s it has, so Dlg.First has fired and "Next"
        // is typing, with at least its first character shown.
        EngineHost.Run(0.4f);
        Assert.Equal("Hi", vis.dialogueText.text);
        Assert.Empty(busEvents);
        EngineHost.Run(0.4f);
        Assert.Equal(new[] { "Dlg.First" }, busEvents);
        Assert.StartsWith("N", vis.dialogueText.text);
    }

    [Fact]
    public void EmotionTheSpeakerLacksHidesTheAvatar()
    {
        // Happy has a sprite for Mira and angry has none, so after E the image must be emptied and
        // disabled rather than keep the happy sprite.
        manager.PlayDialogue(Dialogue(Line("Yay", "happy", 0f, null), Line("Grr", "angry", 0f, null)));
        EngineHost.Run(0.5f);
        Assert.Same(happy, vis.avatarImage.sprite);
        Assert.True(vis.avatarImage.enabled);

        EngineHost.PressKey(KeyCode.E);
        EngineHost.Step();
        Assert.Null(vis.avatarImage.sprite);
        Assert.False(vis.avatarImage.enabled);
    }

    [Fact]
    public void SecondDialogueQueuesOrInterrupts()
    {
        var a = Dialogue(Line("From A", "neutral", 0f, null));
        var b = Dialogue(Line("From B", "neutral", 0f, null));
        var c = Dialogue(Line("From C", "neutral", 0f, null));
        var started = new List<DialogueSO>();
        var completed = new List<DialogueSO>();
        manager.OnDialogueStarted += (d, who) => started.Add(d);
        manager.OnDialogueComplete += completed.Add;

        // queueDialogues is on here: b must wait, unstarted, until E ends a.
        manager.PlayDialogue(a);
        manager.PlayDialogue(b);
        EngineHost.Run(0.5f);
        Assert.Equal(new[] { a }, started);
        Assert.Equal("From A", vis.dialogueText.text);
        EngineHost.PressKey(KeyCode.E);
        EngineHost.Run(0.5f);
        Assert.Equal(new[] { a, b }, started);
        Assert.Equal(new[] { a }, completed);
        Assert.Equal(b, manager.CurrentDialogue);
        Assert.Equal("From B", vis.dialogueText.text);

        // With queueing off, c replaces b at once; b is never reported complete, so completed
        // holds only a and c, and the panel stays open through the switch.
        manager.queueDialogues = false;
        manager.PlayDialogue(c);
        EngineHost.Run(0.5f);
        Assert.Equal(c, manager.CurrentDialogue);
        Assert.Equal("From C", vis.dialogueText.text);
        Assert.True(vis.dialoguePanel.gameObject.activeSelf);
        EngineHost.PressKey(KeyCode.E);
        EngineHost.Run(0.2f);
        Assert.Equal(new[] { a, c }, completed);
        Assert.False(manager.IsPlaying());
    }

    [Fact]
    public void StopHidesThePanelAndDropsTheQueue()
    {
        var started = new List<DialogueSO>();
        var completed = new List<DialogueSO>();
        manager.OnDialogueStarted += (d, who) => started.Add(d);
        manager.OnDialogueComplete += completed.Add;
        var a = Dialogue(Line("From A", "neutral", 0f, null));
        manager.PlayDialogue(a);
        manager.PlayDialogue(Dialogue(Line("From B", "neutral", 0f, null)));
        EngineHost.Run(0.2f);

        // Stopping mid-line hides the panel, frees the player and discards the queued B without
        // starting it; a stopped dialogue is not reported complete.
        manager.StopDialogue();
        EngineHost.Run(1f);
        Assert.False(vis.dialoguePanel.gameObject.activeSelf);
        Assert.False(manager.IsPlaying());
        Assert.Null(manager.CurrentDialogue);
        Assert.Equal(new[] { a }, started);
        Assert.Empty(completed);
        player.SetInput(new Vector2(1f, 0f));
        EngineHost.Run(0.5f);
        Assert.True(player.transform.position.x > 0.1f);

        // The dropped queue stays dropped: the next dialogue's end starts nothing.
        var c = Dialogue(Line("From C", "neutral", 0f, null));
        manager.PlayDialogue(c);
        EngineHost.Run(0.5f);
        EngineHost.PressKey(KeyCode.E);
        EngineHost.Run(0.5f);
        Assert.Equal(new[] { a, c }, started);
        Assert.False(manager.IsPlaying());
    }

    [Fact]
    public void DialogueThatEndsAtOnceLetsTheNextPlay()
    {
        // Without a visualizer the dialogue ends at once, and an empty dialogue does too;
        // IsPlaying is false straight after PlayDialogue, with no time run.
        manager.visualizer = null;
        manager.PlayDialogue(Dialogue(Line("Unseen", "neutral", 0f, null)));
        Assert.False(manager.IsPlaying());
        manager.visualizer = vis;
        manager.PlayDialogue(Dialogue());
        Assert.False(manager.IsPlaying());

        // A later dialogue must still play, so those instant endings leave the manager free.
        manager.PlayDialogue(Dialogue(Line("Next", "neutral", 0f, null)));
        EngineHost.Run(0.5f);
        Assert.Equal("Next", vis.dialogueText.text);
    }

    /// <summary>
    /// Every call with an event name adds another bus subscription, so each name is used once per
    /// test; a null name becomes an empty onFinishEvent with no subscriber. The speaker is always
    /// Mira.
    /// </summary>
    DialogueSO.Replica Line(string text, string emotion, float cps, string onFinish)
    {
        if (onFinish != null)
            GlobalEventBus.Subscribe(onFinish, _ => busEvents.Add(onFinish));
        return new DialogueSO.Replica { speaker = mira, text = text, avatarEmotion = emotion, charsPerSecond = cps, onFinishEvent = onFinish ?? "" };
    }

    /// <summary>
    /// With no lines this gives a dialogue whose replicas list is empty.
    /// </summary>
    static DialogueSO Dialogue(params DialogueSO.Replica[] lines) =>
        EngineHost.CreateAsset<DialogueSO>(d => d.replicas.AddRange(lines));

    static T Child<T>(GameObject parent, string name) where T : Component
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent.transform);
        return go.AddComponent<T>();
    }
}
