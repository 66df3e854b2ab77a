/*
 * Plays the full scene as the example program builds it. Each test gets a new Scene, started in
 * the constructor, clicks and slides by object name, then reads labels, active flags and World's
 * state. Shown sees only active objects through Find, while Any reaches hidden ones too. The later
 * tests call World, power and territory methods directly for the rules that need the loaded data,
 * so the Resources files must sit beside the test assembly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The scene's stand-ins share static state (the main camera, the quit handler, the log), so tests run
// one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// One test a job, through the scene as the start builds it, then the rules that need the game's data.
public class SceneTests
{
    /// <summary>
    /// Maps world.ending to the stem of its object names: the reason under Future is the stem
    /// itself and the ending screen is the stem plus " Ending", so ww3 gives WW3 and WW3 Ending.
    /// </summary>
    static readonly Dictionary<string, string> EndingNames = new Dictionary<string, string>
    {
        ["ctulhu"] = "Ctulhu",
        ["shubnig"] = "Shubnig",
        ["cleanse-non-awakened"] = "Cleanse Non-Awakened",
        ["cleanse-awakened"] = "Cleanse Awakened",
        ["ww3"] = "WW3",
        ["peace"] = "Peace",
    };

    readonly Scene scene = new Scene();
    readonly World world;

    public SceneTests()
    {
        // Start runs before each test, so every test begins at 1900 with the intro showing.
        scene.Start();
        world = scene.world;
    }

    void Click(params string[] names)
    {
        foreach (var name in names)
        {
            scene.Click(name);
        }
    }

    void OpenChoices()
    {
        // Three clicks reveal the intro's parts, and the fourth opens the choices.
        Click("Story", "Story", "Story", "Story");
    }

    bool Shown(string name)
    {
        return scene.Find(name) != null;
    }

    // Finds hidden objects too.
    GameObject Any(string name)
    {
        // First throws when no object has the name, failing the test there.
        return scene.roots.SelectMany(Scene.All).First(gameObject => gameObject.name == name);
    }

    string Text(string name)
    {
        return Any(name).GetComponent<UILabel>().text;
    }

    GreatPower Power(string name)
    {
        // Single throws unless exactly one match exists.
        return world.greatPowers.Single(power => power.name == name);
    }

    Territory Land(string name)
    {
        return world.territories.Single(territory => territory.name == name);
    }

    string Owners()
    {
        // Owner names by territory, comma-joined, with an unowned one left empty, as in
        // Germania,,Russia; equal strings mean the same map.
        return string.Join(",", world.territories.Select(territory => territory.greatPower?.name));
    }

    [Fact]
    public void NewWorldPaintsTheMapAndShowsTheOpeningStory()
    {
        Assert.Equal(6, world.greatPowers.Count);
        // Six powers with six relations each, and every border listed from both sides.
        Assert.All(world.greatPowers, power => Assert.Equal(6, power.relations.Count));
        Assert.Equal(19, world.territories.Count);
        Assert.All(world.territories, territory => Assert.All(territory.borders, border => Assert.Contains(territory, border.borders)));
        Assert.Equal("1900", Text("Year"));
        // Central Europe wears Germania's colour, while the Balkans stay white.
        Assert.Equal(Power("Germania").color, Any("Central Europe").GetComponent<UI2DSprite>().color);
        Assert.Equal(Color.white, Any("Balkans").GetComponent<UI2DSprite>().color);
        Assert.Equal("A New Century", world.articleViewer.storyHeader.text);
    }

    [Fact]
    public void SliderTravelsToAYearAndBackToTheSameWorld()
    {
        // The slider spans 1900 to 2000: 0.5 is 1950, 0.6 is 1960 and 1 is 2000.
        scene.Slide(0.5f);
        Assert.Equal(1950, world.year);
        var owners = Owners();
        var deaths = world.unnaturalDeaths;
        var articles = world.articles.Count;
        // Going forward to 1980 and back must rebuild the same 1950: owners, deaths and article
        // count all equal.
        scene.Slide(0.8f);
        scene.Slide(0.5f);

        Assert.Equal(1950, world.year);
        Assert.Equal(owners, Owners());
        Assert.Equal(deaths, world.unnaturalDeaths);
        Assert.Equal(articles, world.articles.Count);
        // At 1950 the viewer shows the period 1920-1940 and that period's last story header.
        Assert.Equal("News from 1920-1940", world.articleViewer.yearRangeLabel.text);
        Assert.Equal(world.articles.Last(article => article.isStoryEvent && article.year == 1940).header, world.articleViewer.storyHeader.text);
        Assert.Equal("blank", world.articleViewer.storyImage.sprite2D.name);
        Assert.Equal("silence", world.articleViewer.GetComponent<AudioSource>().clip.name);
        Assert.False(world.articleViewer.exitHint.activeSelf);

        scene.Slide(1);
        Assert.True(world.articleViewer.exitHint.activeSelf);
    }

    [Fact]
    public void YearButtonMovesTheSliderAndTheWorld()
    {
        OpenChoices();
        // The year buttons sit under Tablet, so the tablet must be opened first.
        Click("Open Tablet", "1960");

        Assert.Equal(0.6f, world.slider.value, 3);
        Assert.Equal(1960, world.year);
        Assert.Equal("1960", Text("Year"));
    }

    [Fact]
    public void YearsPassingChangeOwnersAndDeaths()
    {
        var owners = Owners();
        scene.Slide(1);

        Assert.NotEqual(owners, Owners());
        Assert.True(world.unnaturalDeaths > 0);
        // Deaths show as a count followed by M, like Deaths: 12M.
        Assert.Equal("Deaths: " + world.unnaturalDeaths + "M", Text("Deaths"));

        // Germania's two territories border each other; a random skirmish attacks only others' land.
        world.Reset();
        var germania = Power("Germania");
        for (int i = 0; i < 20; i++)
        {
            world.RunRandomSkirmish(germania, false);
        }
        Assert.All(germania.territories, territory => Assert.Equal(0, territory.unnaturalDeaths));
    }

    [Fact]
    public void EachPeriodAddsItsStoryAndTheLastSetsTheEnding()
    {
        // Cleared, so a set ending can only come from this run to 2000.
        world.ending = string.Empty;
        scene.Slide(1);

        // One story article per period, 1900 to 2000 by twenties.
        Assert.Equal(new[] { 1900, 1920, 1940, 1960, 1980, 2000 }, world.articles.Where(article => article.isStoryEvent).Select(article => article.year));
        Assert.Equal("The Realization", world.articles.Last().header);
        Assert.Contains(world.ending, EndingNames.Keys);
    }

    [Fact]
    public void ChangeIsPlannedThenSubmittedAndReplaysTheCentury()
    {
        OpenChoices();
        Assert.Equal("The Butterfly Effect - 1876 Attempt # 1", Text("Title"));
        Click("Russia", "Isolationist");
        // The plan reads the power and the change words, with the padding cut.
        Assert.Equal("I should go to Russia and raise an isolationist leader", Text("Plan"));
        Assert.True(Any("Submit").GetComponent<Collider>().enabled);

        Click("Submit");

        var change = world.changes.Single();
        Assert.Equal(("leader-type", 3f, "Russia"), (change.change, change.amount, change.target));
        // Submitting replays the whole century at once.
        Assert.Equal(2000, world.year);
        Assert.Equal(ExpansionPersonality.Isolationalist, Power("Russia").expansionPersonality);
        Assert.True(Shown("Future"));
        // After the replay the choices are reset for another attempt: Who is shown again, the plan
        // is back to its start and Submit is blocked.
        Assert.False(Any("Choices").activeSelf);
        Assert.True(Any("Who").activeSelf);
        Assert.Equal("I should go to... ", Text("Plan"));
        Assert.False(Any("Submit").GetComponent<Collider>().enabled);
    }

    [Fact]
    public void SecondChangeReplaysTheCenturyAgain()
    {
        OpenChoices();
        // Jump reopens the choices between the two changes.
        Click("Russia", "Isolationist", "Submit", "Jump", "Russia", "Opportunist", "Submit");

        Assert.Equal(2, world.changes.Count);
        // Both changes are kept, and the later leader type wins.
        Assert.Equal(ExpansionPersonality.Opportunistic, Power("Russia").expansionPersonality);
    }

    [Fact]
    public void FutureTellsTheEndingAndJumpsLeftAndAcceptShowsTheEndingScreen()
    {
        OpenChoices();
        Click("USA", "Welcome", "Submit");
        // Exactly one reason is shown, the one for the ending reached.
        Assert.Equal(new[] { EndingNames[world.ending] }, EndingNames.Values.Where(Shown));
        Assert.Equal("You can jump back two more times.", Text("Jumps"));

        Click("Jump", "China", "Distrust", "Submit", "Jump", "all", "Productivity", "Submit");
        // Three submits use every jump; the label then says none are left.
        Assert.Equal("You feel no more space in space-time.", Text("Jumps"));
        // A fourth jump leaves Future on screen.
        Click("Jump");
        Assert.True(Shown("Future"));

        Click("Accept");
        Assert.False(Shown("Future"));
        // Accept hides Future and shows the ending screen for world.ending.
        Assert.True(Shown(EndingNames[world.ending] + " Ending"));
    }

    [Fact]
    public void TabletOpensOverTheScreenAndExitReturnsToIt()
    {
        OpenChoices();
        // Opened from Choices, the tablet hides Choices; opened after a submit, it hides Future,
        // and Exit brings back whichever one it hid.
        Click("Open Tablet");
        Assert.True(Shown("Tablet"));
        Assert.False(Shown("Choices"));
        Click("Exit");
        Assert.True(Shown("Choices"));
        Assert.False(Shown("Tablet"));

        Click("Germania", "Friendship", "Submit", "Open Tablet");
        Assert.True(Shown("Tablet"));
        Assert.False(Shown("Future"));
        Click("Exit");
        Assert.True(Shown("Future"));
        Assert.False(Shown("Choices"));
    }

    [Fact]
    public void JumpShowsTheChoicesAgain()
    {
        OpenChoices();
        Click("USA", "Friendship", "Submit", "Jump");

        Assert.True(Shown("Choices"));
        Assert.True(Shown("Who"));
        Assert.False(Shown("Future"));
        // Each jump moves the year on by one and the attempt count by one.
        Assert.Equal("The Butterfly Effect - 1877 Attempt # 2", Text("Title"));
    }

    [Fact]
    public void IntroRevealsAPartAClickThenOpensTheChoices()
    {
        Assert.False(Shown("First"));
        Click("Story");
        Assert.True(Shown("First"));
        Assert.False(Shown("Second"));
        Click("Story");
        Assert.True(Shown("Second"));
        Assert.True(Shown("Picture"));
        Click("Story");
        Assert.True(Shown("Third"));
        Assert.False(Shown("Choices"));
        Click("Story");
        Assert.True(Shown("Choices"));
        Assert.False(Shown("Intro"));
    }

    [Fact]
    public void CreditsShowAndHideOnEachClick()
    {
        OpenChoices();
        Click("Credits");
        // Each click flips the credits text.
        Assert.True(Shown("Credits Text"));
        Click("Credits");
        Assert.False(Shown("Credits Text"));
    }

    [Fact]
    public void QuitAsksTheApplicationToQuit()
    {
        OpenChoices();
        var asked = 0;
        // The refusing handler keeps Application.Quit from ending the test process; it is removed
        // in finally, since the event is static and outlives this test.
        Func<bool> refuse = () =>
        {
            asked++;
            return false;
        };
        Application.wantsToQuit += refuse;
        try
        {
            Click("Quit");
        }
        finally
        {
            Application.wantsToQuit -= refuse;
        }
        Assert.Equal(1, asked);
    }

    [Fact]
    public void OpeningTheChoicesPlaysTheMusic()
    {
        var audio = Any("Main Camera").GetComponent<AudioSource>();
        // Silent until the choices open.
        Assert.False(audio.isPlaying);
        OpenChoices();
        Assert.True(audio.isPlaying);
        Assert.Equal("silence", audio.clip.name);
    }

    [Fact]
    public void ClickingTheWorldRunsTenYears()
    {
        // World has no collider, so the click reaches it, and one click runs ten years.
        Click("World");
        Assert.Equal(1910, world.year);
        Assert.Equal("1910", Text("Year"));
    }

    [Fact]
    public void EventsAreLoggedThroughDebugLog()
    {
        var log = new StringWriter();
        var error = Console.Error;
        // Debug.Log writes to standard error, so the test captures that stream and restores it in
        // finally.
        Console.SetError(log);
        try
        {
            world.Tick();
        }
        finally
        {
            Console.SetError(error);
        }
        Assert.Contains("World: Start year 1901", log.ToString());
        Assert.Contains("Central Europe: Population growth", log.ToString());
    }

    [Fact]
    public void UnionCompletesHandsTheTerritoryOverAndEndsRivalUnions()
    {
        var germania = Power("Germania");
        var russia = Power("Russia");
        var balkans = Land("Balkans");
        // Germania's union is near completion, and this year's 100 goods of tax take it over the
        // line; Russia's rival union on the same land must end too.
        var union = new Union { greatPower = germania, territory = balkans, goods = 290 };
        var rival = new Union { greatPower = russia, territory = balkans };
        germania.unions.Add(union);
        russia.unions.Add(rival);
        balkans.unions.AddRange(new[] { union, rival });
        germania.tickTaxGoods = 100;

        germania.TickEnd();

        Assert.Same(germania, balkans.greatPower);
        Assert.Contains(balkans, germania.territories);
        Assert.DoesNotContain(union, germania.unions);
        Assert.Empty(russia.unions);
        Assert.Empty(balkans.unions);
        Assert.Equal("Balkans joins Germania", world.articles.Last().header);
    }

    [Fact]
    public void ConquestTakesTheTerritoryAndEndsOnceSuppressed()
    {
        var russia = Power("Russia");
        var scandinavia = Land("Scandinavia");
        // With 30 goods of tax, Russia takes Scandinavia by conquest within one TickEnd.
        russia.tickTaxGoods = 30;

        russia.TickEnd();

        var conquest = russia.conquests.Single();
        Assert.Same(russia, scandinavia.greatPower);
        Assert.Same(conquest, scandinavia.conquest);
        Assert.Equal("Russia conquers Scandinavia", world.articles.Last().header);

        // One goods short of CONVERT_YEARS × population, floored, so this year's spending
        // completes the suppression.
        conquest.goods = Mathf.FloorToInt(GreatPower.CONVERT_YEARS * scandinavia.population) - 1;
        russia.tickTaxGoods = 100;
        russia.TickEnd();

        Assert.DoesNotContain(conquest, russia.conquests);
        Assert.Null(scandinavia.conquest);
        Assert.Same(russia, scandinavia.greatPower);
    }

    [Fact]
    public void EndingFollowsTheRulesAtTwoThousand()
    {
        // Each case starts from a reset world at 2000, applies one setup and asks for the
        // end-of-period check.
        string Ending(Action setUp)
        {
            world.Reset();
            world.year = 2000;
            setUp();
            world.CheckEvents("endperiod");
            return world.ending;
        }

        // The 101 and 51 deaths are just past the hundred and fifty million that the Future texts
        // name; an empty setup gives peace.
        Assert.Equal("ctulhu", Ending(() => world.unnaturalDeaths = 101));
        Assert.Equal("shubnig", Ending(() => world.unnaturalDeaths = 51));
        Assert.Equal("cleanse-non-awakened", Ending(() => Power("USA").awakenedArmy = 100));
        Assert.Equal("cleanse-awakened", Ending(() => world.greatPowers.ForEach(power => power.awakenedPublicOpinion = -0.75f)));
        Assert.Equal("ww3", Ending(() => world.greatPowers.ForEach(power => power.relations.Keys.ToList().ForEach(other => power.relations[other] = 1))));
        Assert.Equal("peace", Ending(() => { }));
    }

    [Fact]
    public void SubmitDoesNothingBeforeTheChangeIsComplete()
    {
        OpenChoices();
        // A power picked with no change records nothing, stays off Future and keeps the change
        // menu open.
        Click("Germania", "Submit");

        Assert.Empty(world.changes);
        Assert.False(Shown("Future"));
        Assert.True(Shown("What"));
    }
}
