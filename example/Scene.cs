// The host's part, which Unity plays for the game: builds the scene as Unity would load it, with every
// script placed and its fields wired, calls OnEnable and Start, delivers clicks and slider moves, and
// tells what the screen shows. It holds no rule of the game.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Every object made through Make either joins roots or hangs under a parent, so walking roots with
/// All reaches every object, hidden ones included.
/// </summary>
public class Scene
{
    /// <summary>
    /// Top-level objects in creation order; Find and Screen walk them in this order, so of two
    /// active objects with one name the earlier one wins.
    /// </summary>
    public readonly List<GameObject> roots = new List<GameObject>();
    public readonly World world;

    public Scene()
    {
        // The only camera, so Camera.main points at it; the music test expects its AudioSource to
        // play once the choices open.
        var camera = Make("Main Camera", null);
        camera.AddComponent<Camera>();
        camera.AddComponent<AudioSource>();

        world = Make("World", null).AddComponent<World>();
        // Load returns null for a missing file, and the loop below reads territoryCsv.text, so
        // both files must be in Resources.
        world.territoryCsv = Resources.Load<TextAsset>("territories");
        world.articlesCsv = Resources.Load<TextAsset>("articles");
        world.territorySpritesParent = Make("Map", null);
        // One object per line after the first: three lines without a trailing newline make two
        // objects, and a trailing newline adds an empty piece and one more object.
        for (int i = 1; i < world.territoryCsv.text.Split('\n').Length; i++)
        {
            var territory = Make("Territory " + i, world.territorySpritesParent);
            territory.AddComponent<TerritoryVisual>();
            territory.AddComponent<UI2DSprite>();
        }
        world.yearLabel = Label("Year", null, string.Empty);
        world.deathLabel = Label("Deaths", null, string.Empty);

        var intro = Make("Intro", null);
        // Hidden at first, so Scene.Start gives nothing under them OnEnable or Start; showing them
        // later sends OnEnable only.
        var choices = Make("Choices", null, false);
        var tablet = Make("Tablet", null, false);
        var future = Make("Future", null, false);
        // The ending screens and the credits text are hidden roots that AcceptFuture and Credits
        // show.
        var ctulhuEnding = Text("Ctulhu Ending", null, "The dead were enough. Something old and vast wakes beneath the sea, and the world ends.");
        var shubnigEnding = Text("Shubnig Ending", null, "The dead feed a dark mother, and her young walk the ruined earth.");
        var cleanseNonEnding = Text("Cleanse Non-Awakened Ending", null, "The awakened armies sweep away everyone who never woke.");
        var cleanseEnding = Text("Cleanse Awakened Ending", null, "The awakened are hunted down to the last.");
        var ww3Ending = Text("WW3 Ending", null, "The powers grow so close that their quarrels become a third world war.");
        var peaceEnding = Text("Peace Ending", null, "The century ends in peace.");
        var creditsText = Text("Credits Text", null, "Made with Unity and NGUI. Thanks for playing.");

        var story = Make("Story", intro).AddComponent<StoryClick>();
        story.gameObject.AddComponent<Collider>();
        Label("Hint", story.gameObject, "Click to read on.");
        // These parts are made active, yet the intro test finds none shown until clicked, so
        // StoryClick decides when each appears.
        story.first = Label("First", story.gameObject, "Letters from the year 2000 tell of a century gone wrong.");
        story.second = Label("Second", story.gameObject, "A machine can send you back to 1876, to change one thing.");
        story.sprite = Make("Picture", story.gameObject).AddComponent<UI2DSprite>();
        story.sprite.sprite2D = Resources.Load<Sprite>("articles/blank");
        story.third = Label("Third", story.gameObject, "Choose where to go and what to change, then see what becomes of the world.");
        story.nextScreen = choices;
        story.root = intro;

        // Placed under the hidden Choices, so it wakes only when Choices is shown.
        Make("Music", choices).AddComponent<MusicCue>().mainSound = Resources.Load<AudioClip>("articles/SoundFX/silence");
        var title = Label("Title", choices, string.Empty);
        var plan = Label("Plan", choices, "I should go to... ");
        var menu = Make("Menu", choices);
        var who = Make("Who", menu);
        var what = Make("What", menu, false);
        // Click ignores Submit while this collider is disabled; picking a power and a change
        // enables it.
        var submit = Button<ChangeHistory>("Submit", menu, "Change history");
        submit.gameObject.AddComponent<UIButton>();
        submit.gameObject.AddComponent<Collider>().enabled = false;
        submit.nextMenu = future;
        submit.world = world;
        submit.changeLabel = plan;
        submit.firstChange = who;
        submit.titleLabel = title;
        foreach (var power in new[] { "Germania", "Hisfrancia", "Great Brittain", "USA", "China", "Russia", "all" })
        {
            var pick = Button<PickChoice>(power, who, Padded(power == "all" ? "every great power" : power));
            pick.choiceLabel = plan;
            pick.nextMenu = what;
            pick.changeHistory = submit;
            pick.targetSelectName = power;
        }
        // Each row gives the name, change key, amount and plan words; the leader types differ only
        // by the amounts 1 to 4, so Isolationist is recorded as ("leader-type", 3).
        foreach (var (name, change, amount, words) in new[] {
            ("Productivity", "productivity", 0.25f, "and boost its industry"),
            ("Friendship", "relationships", 0.25f, "and make friends of its rivals"),
            ("Hostility", "relationships", -0.25f, "and turn it against its rivals"),
            ("Welcome", "awakened-opinion", 0.25f, "and win it over to the awakened"),
            ("Distrust", "awakened-opinion", -0.25f, "and turn it against the awakened"),
            ("Opportunist", "leader-type", 1f, "and raise an opportunist leader"),
            ("Economist", "leader-type", 2f, "and raise an economist leader"),
            ("Isolationist", "leader-type", 3f, "and raise an isolationist leader"),
            ("Militarist", "leader-type", 4f, "and raise a militarist leader") })
        {
            var pick = Button<PickChoice>(name, what, Padded(words));
            pick.choiceLabel = plan;
            pick.changeHistory = submit;
            pick.change = change;
            pick.amount = amount;
        }
        var lookFromChoices = Button<LookAtTablet>("Open Tablet", choices, "Tablet");
        lookFromChoices.choicesUI = choices;
        lookFromChoices.tablet = tablet;
        Button<Credits>("Credits", choices, "Credits").toggle = creditsText;
        // Quit ends the process unless a wantsToQuit handler answers false, as the quit test
        // arranges.
        Button<CloseApplication>("Quit", choices, "Quit");

        // Stored in World too, so the game fills these labels, the image and the sound.
        var viewer = world.articleViewer = Make("Article Viewer", tablet).AddComponent<ArticleViewer>();
        viewer.gameObject.AddComponent<AudioSource>();
        viewer.world = world;
        viewer.yearRangeLabel = Label("Range", viewer.gameObject, string.Empty);
        viewer.storyHeader = Label("Header", viewer.gameObject, string.Empty);
        viewer.storyBody = Label("Body", viewer.gameObject, string.Empty);
        viewer.storyCondition = Label("Condition", viewer.gameObject, string.Empty);
        viewer.storyResult = Label("Result", viewer.gameObject, string.Empty);
        viewer.storyImage = Make("Image", viewer.gameObject).AddComponent<UI2DSprite>();
        // Hidden until the century's end: the slider test finds it shown only at 1.
        viewer.exitHint = Text("Exit Hint", viewer.gameObject, "The century is over: Exit to see the future.");
        world.slider = Make("Slider", tablet).AddComponent<UISlider>();
        // Called only when the clamped value changes: from 0, Slide(0) calls nothing, while
        // Slide(1.5) clamps to 1 and calls once.
        world.slider.onChange = world.OnYearSlide;
        // Five buttons, 1920 to 2000; the year-button test expects 1960 to set the slider to 0.6.
        for (int year = 1920; year <= 2000; year += 20)
        {
            var setSlider = Button<SetSlider>(year.ToString(), tablet, year.ToString());
            setSlider.slider = world.slider;
            setSlider.year = year;
        }
        var exit = Button<ExitTablet>("Exit", tablet, "Exit");
        exit.choicesUI = choices;
        // Holding both screens lets Exit return to whichever one the tablet was opened over.
        exit.endingUI = future;
        exit.tablet = tablet;
        exit.world = world;

        var accept = Button<AcceptFuture>("Accept", future, "Accept this future");
        accept.world = world;
        // One text per ending, all hidden; the future test finds exactly one shown, the one
        // matching world.ending.
        accept.ctulhuText = Text("Ctulhu", future, "More than a hundred million died this century. Something has noticed.");
        accept.shubnigText = Text("Shubnig", future, "More than fifty million died this century, and something feeds on them.");
        accept.cleanseNonText = Text("Cleanse Non-Awakened", future, "The awakened armies outnumber all others.");
        accept.cleanseText = Text("Cleanse Awakened", future, "The world fears the awakened.");
        accept.ww3Text = Text("WW3", future, "The great powers are all too close.");
        accept.peaceText = Text("Peace", future, "An uneasy calm holds.");
        accept.ctulhuEnding = ctulhuEnding;
        accept.shubnigEnding = shubnigEnding;
        accept.cleanseNonEnding = cleanseNonEnding;
        accept.cleanseEnding = cleanseEnding;
        accept.ww3Ending = ww3Ending;
        accept.peaceEnding = peaceEnding;
        accept.jumpLabel = Label("Jumps", future, string.Empty);
        var jump = Button<JumpReset>("Jump", future, "Jump back");
        jump.choiceList = choices;
        jump.theFuture = future;
        // Handed to AcceptFuture; the collider stays enabled, yet once the jumps run out a click
        // on Jump leaves Future shown.
        accept.jumpButton = jump.gameObject.AddComponent<UIButton>();
        jump.gameObject.AddComponent<Collider>();
        // A second Open Tablet, over Future; Find clicks whichever one is active, and if both were
        // active, the one under Choices, made first.
        var lookFromFuture = Button<LookAtTablet>("Open Tablet", future, "Tablet");
        lookFromFuture.choicesUI = future;
        lookFromFuture.tablet = tablet;
    }

    /// <summary>
    /// A new object is already active, so SetActive(true) returns at once and SetActive(false) only
    /// hides it; building never sends OnEnable.
    /// </summary>
    GameObject Make(string name, GameObject parent, bool active = true)
    {
        var gameObject = new GameObject(name);
        if (parent == null)
        {
            roots.Add(gameObject);
        }
        else
        {
            gameObject.transform.parent = parent.transform;
        }
        gameObject.SetActive(active);
        return gameObject;
    }

    UILabel Label(string name, GameObject parent, string text, bool active = true)
    {
        var label = Make(name, parent, active).AddComponent<UILabel>();
        label.text = text;
        return label;
    }

    // A hidden text, shown by a script.
    GameObject Text(string name, GameObject parent, string text)
    {
        return Label(name, parent, text, false).gameObject;
    }

    // A button: the object with its script, and its text in a child label.
    T Button<T>(string name, GameObject parent, string text) where T : Component, new()
    {
        // The script sits on the button, where OnClick arrives; every text child is named Text, so
        // clicks name the button.
        var button = Make(name, parent);
        Label("Text", button, text);
        return button.AddComponent<T>();
    }

    // PickChoice cuts five characters from each end of its button's text.
    static string Padded(string words)
    {
        return "     " + words + "     ";
    }

    IEnumerable<GameObject> Active()
    {
        // ToList snapshots the preorder, so scripts showing or hiding objects during a loop over
        // it don't change that loop.
        return roots.SelectMany(All).Where(gameObject => gameObject.activeInHierarchy).ToList();
    }

    public static IEnumerable<GameObject> All(GameObject gameObject)
    {
        // The object comes first, then each child's subtree in attach order, hidden ones included.
        return new[] { gameObject }.Concat(gameObject.transform.Cast<Transform>().SelectMany(child => All(child.gameObject)));
    }

    /// <summary>
    /// What Unity does as the scene loads: OnEnable on the active scripts, then Start before the first
    /// frame.
    /// </summary>
    public void Start()
    {
        // Each object in the snapshot gets OnEnable, even one that an earlier script hid in this
        // loop.
        foreach (var gameObject in Active())
        {
            gameObject.SendMessage("OnEnable");
        }
        // Re-read after the OnEnable pass, so only what is still active gets Start.
        foreach (var gameObject in Active())
        {
            gameObject.SendMessage("Start");
        }
    }

    public GameObject Find(string name)
    {
        // Null for hidden or unknown names, so clicking them does nothing.
        return Active().FirstOrDefault(gameObject => gameObject.name == name);
    }

    /// <summary>
    /// NGUI sends OnClick to the active object clicked, only where it has no collider or an enabled one.
    /// </summary>
    public void Click(string name)
    {
        var clicked = Find(name);
        // Objects with no collider, like World, still take clicks; a disabled collider blocks
        // them.
        if (clicked != null && (clicked.GetComponent<Collider>() == null || clicked.GetComponent<Collider>().enabled))
        {
            clicked.SendMessage("OnClick");
        }
    }

    public void Slide(float value)
    {
        // Goes through the setter: the value is clamped to 0..1, and World hears of it only on a
        // change.
        world.slider.value = value;
    }

    /// <summary>
    /// One line for each active object that shows something: a label's text, a sprite's colour and
    /// name, an audio source's playing clip.
    /// </summary>
    public string Screen()
    {
        var lines = new List<string>();
        foreach (var root in roots)
        {
            Describe(root, string.Empty, lines);
        }
        return string.Join("\n", lines);
    }

    static void Describe(GameObject gameObject, string path, List<string> lines)
    {
        // Stopping here hides a hidden object's whole subtree, as activeInHierarchy would.
        if (!gameObject.activeSelf)
        {
            return;
        }
        // Names are joined by slashes, as in Intro/Story/Hint: Click to read on.
        path += gameObject.name;
        var label = gameObject.GetComponent<UILabel>();
        var sprite = gameObject.GetComponent<UI2DSprite>();
        var audio = gameObject.GetComponent<AudioSource>();
        if (label != null)
        {
            lines.Add(path + ": " + label.text);
        }
        if (sprite != null)
        {
            // As in Intro/Story/Picture: RGBA(1.000, 1.000, 1.000, 1.000) blank; with no sprite,
            // only the colour is printed.
            lines.Add(path + ": " + sprite.color + (sprite.sprite2D != null ? " " + sprite.sprite2D.name : string.Empty));
        }
        if (audio != null && audio.isPlaying)
        {
            lines.Add(path + ": playing " + audio.clip.name);
        }
        foreach (Transform child in gameObject.transform)
        {
            Describe(child.gameObject, path + "/", lines);
        }
    }
}
