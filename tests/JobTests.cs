/*
 * Drives the game's scripts end to end through the example host. Each test gets its own temporary
 * data folder, and the constructor starts Title. Play then sends host action lines, each of which
 * runs 25 s of 0.02 s frames, while RunFrames steps single frames for finer timing. Cross ferries
 * a soul up to the realm choice, and the Realm helpers pick questions and waypoints by the index
 * order of the realm buttons. Two tests start the example program as a separate process to see
 * stored coins outlast a restart.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;

// The engine's state is static.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class JobTests
{
    /// <summary>
    /// xUnit makes a new instance for every test, so each test starts with an empty folder for
    /// PlayerPrefs.txt and the .soul files.
    /// </summary>
    readonly string dataFolder = Directory.CreateTempSubdirectory().FullName;

    public JobTests()
    {
        // This must come before Host.Start, because PlayerPrefs reads its file again whenever the
        // folder path changes, so one test's coins don't carry into the next.
        Application.persistentDataPath = dataFolder;
        Host.Start();
    }

    static GameState Game => Host.Game;

    static void Play(params string[] lines)
    {
        foreach (var line in lines)
            Host.Act(line);
    }

    /// <summary>
    /// The typed text is appended to the selected field, so it must be empty or cleared beforehand,
    /// and then the answer button is clicked.
    /// </summary>
    static void Answer(string text) => Play("type " + text, "answer");

    static void RunFrames(int count)
    {
        for (int i = 0; i < count; i++)
            Engine.RunFrame(Host.Frame);
    }

    /// <summary>
    /// Opens Game with the given coins and ferries a soul to the realm choice.
    /// </summary>
    static void Cross(int coins)
    {
        // Coins are stored before start so that Game opens with them; "new soul" then adds one,
        // which leaves coins + 1, and the three answers reach the realm panel.
        PlayerPrefs.SetInt("Coins", coins);
        Play("start", "new soul");
        Answer("the sea");
        Answer("my sister");
        Answer("nothing");
    }

    /// <summary>
    /// Index 0, 1 and 2 match the host's ClickedDestination arguments for tartarus, asphodel and
    /// elysium.
    /// </summary>
    static string[] RealmQuestions(int realm) => new[] { Game.TartarusQs, Game.AsphodelQs, Game.ElysiumQs }[realm];

    static Transform[] RealmWaypoints(int realm) => new[] { Game.TartarusWaypoints, Game.AsphodelWaypoints, Game.ElysiumWaypoints }[realm];

    static readonly string[] RealmButtons = { "tartarus", "asphodel", "elysium" };

    [Fact]
    public void FadePanelFadesInOverOneOverFadeSpeedSecondsThenOut()
    {
        var panel = new GameObject("Fade").AddComponent<FadePanel>();
        panel.canvasGroup = panel.gameObject.AddComponent<CanvasGroup>();
        panel.FadeSpeed = 2;
        int calls = 0;
        panel.gameObject.SendMessage("FadeIn", (UnityAction)(() => calls++));

        // With FadeSpeed 2, 10 frames are 0.2 s and alpha goes from 1 to 1 − 0.2 × 2 = 0.6. After
        // 26 frames (0.52 s) it has reached 0, and the callback has run once.
        RunFrames(10);
        Assert.Equal((0.6f, 0), (MathF.Round(panel.canvasGroup.alpha, 3), calls));
        RunFrames(16);
        Assert.Equal((0f, 1), (panel.canvasGroup.alpha, calls));
        RunFrames(30);
        Assert.Equal(1, calls);

        panel.gameObject.SendMessage("FadeOut", (UnityAction)(() => calls++));
        RunFrames(26);
        Assert.Equal((1f, 2), (panel.canvasGroup.alpha, calls));

        // Turned back midway, a fade runs the other way and calls only the latest callback.
        panel.gameObject.SendMessage("FadeIn", (UnityAction)(() => calls += 10));
        RunFrames(10);
        // After 10 frames of FadeIn alpha is 0.6, and 5 frames of FadeOut raise it to 0.8. The
        // final FadeIn reaches 0 and adds only 1000, so calls ends at 2 + 1000.
        panel.gameObject.SendMessage("FadeOut", (UnityAction)(() => calls += 100));
        RunFrames(5);
        Assert.Equal(0.8f, MathF.Round(panel.canvasGroup.alpha, 3));
        panel.gameObject.SendMessage("FadeIn", (UnityAction)(() => calls += 1000));
        RunFrames(26);
        Assert.Equal((0f, 1002), (panel.canvasGroup.alpha, calls));
    }

    [Fact]
    public void TitleMenuLoadsScenesThroughOneTransitionManager()
    {
        // The instance taken on Title must be the only one left after visiting Credits, Title and
        // Game.
        var manager = TransitionManager.GetInstance();
        Play("credits");
        Assert.Equal("Credits", Host.Scene);
        Play("back");
        Assert.Equal("Title", Host.Scene);
        Play("start");
        Assert.Equal("Game", Host.Scene);
        Assert.Equal(new[] { manager }, GameObject.FindObjectsOfType<TransitionManager>());

        // The first quit fades Game back to Title, and the second is Title's own quit.
        Play("quit", "quit");
        Assert.True(Application.hasQuit);
    }

    [Fact]
    public void GameOpensWithTheStoredCoinsAfterTheFadeIn()
    {
        Play("start");
        Assert.Equal("0", Game.TextCoins.text);
        // Even with no coins stored, opening Game writes Coins=0 to the file.
        Assert.Equal("Coins=0", File.ReadAllText(Path.Combine(dataFolder, "PlayerPrefs.txt")).Trim());
        Assert.Equal(0f, Host.Fade.canvasGroup.alpha);
        Assert.True(Game.UINewSoul.activeInHierarchy);

        Play("quit");
        // This is set while Title is shown, so the next Game start reads 3.
        PlayerPrefs.SetInt("Coins", 3);
        Play("start");
        Assert.Equal("3", Game.TextCoins.text);
    }

    [Fact]
    public void CrossingAsksThreeJourneyQuestions()
    {
        Play("start", "new soul");
        // Coins rise from 0 to 1 when a soul is taken on, and the crossing reaches stop 1.
        Assert.Equal(("1", 1f), (Game.TextCoins.text, Game.DistanceTrack.value));
        Assert.Equal(Game.JourneyWaypoints[1].position, Game.CameraRig.position);

        // With nothing typed the answer button is not interactable, so the host drops the click
        // and the distance stays at 1.
        Play("answer");
        Assert.False(Game.ButtonAnswer.interactable);
        Assert.Equal(1f, Game.DistanceTrack.value);
        Play("type maybe", "clear");
        Assert.Equal("", Game.InputAnswer.text);

        // Each prompt is read before answering it, and each answer moves both the distance and the
        // rig to the next stop.
        var asked = new[] { 2, 3, 4 }.Select(stop =>
        {
            var prompt = Game.TextPrompt.text;
            Answer("answer " + stop);
            Assert.Equal(stop, Game.DistanceTrack.value);
            Assert.Equal(Game.JourneyWaypoints[stop].position, Game.CameraRig.position);
            return prompt;
        }).ToList();
        // Exactly three distinct prompts that are all journey questions means none was asked
        // twice.
        Assert.Equal(3, asked.Distinct().Intersect(Game.JourneyQs).Count());
        Assert.True(Game.UIDestination.activeInHierarchy);
    }

    [Fact]
    public void ElysiumCannotBeChosenWithFewerThanTwoCoins()
    {
        // Cross(0) leaves 1 coin, too few for Elysium, so the click is dropped and the realm panel
        // stays shown.
        Cross(0);
        Play("elysium");
        Assert.True(Game.UIDestination.activeInHierarchy);
        Play("tartarus");
        Assert.Contains(Game.TextPrompt.text, Game.TartarusQs);
    }

    [Theory]
    [InlineData(0)]
    [InlineData(1)]
    [InlineData(2)]
    public void RealmAsksThreeOfItsQuestionsOnItsWaypoints(int realm)
    {
        // Cross(5) gives 6 coins, enough for any realm.
        Cross(5);
        Play(RealmButtons[realm]);
        var asked = Enumerable.Range(0, 3).Select(leg =>
        {
            Assert.Equal(RealmWaypoints(realm)[leg].position, Game.CameraRig.position);
            // The realm legs carry the distance on from 5, so it reads 5, 6, 7, and 8 after the
            // last answer.
            Assert.Equal(5 + leg, Game.DistanceTrack.value);
            var prompt = Game.TextPrompt.text;
            Answer("answer " + leg);
            return prompt;
        }).ToList();
        Assert.Equal(3, asked.Distinct().Intersect(RealmQuestions(realm)).Count());
        Assert.Equal(RealmWaypoints(realm)[3].position, Game.CameraRig.position);
        Assert.Equal(8f, Game.DistanceTrack.value);
        Assert.True(Game.UIName.activeInHierarchy);
    }

    [Theory]
    [InlineData(0, "save", 1)]
    [InlineData(1, "save", 0)]
    [InlineData(2, "forget", -2)]
    public void NamingSavesOrForgetsTheSoulAndSettlesCoins(int realm, string action, int coinChange)
    {
        Cross(5);
        Play(RealmButtons[realm]);
        var prompts = Enumerable.Range(4, 3).Select(question =>
        {
            var prompt = Game.TextPrompt.text;
            Answer("answer " + question);
            return prompt;
        }).ToList();
        // Saving with no name typed leaves the naming panel shown.
        Play("save");
        Assert.True(Game.UIName.activeInHierarchy);

        Play("type Old Man", action);
        // Starting from 6 coins, Tartarus with save gives 7, Asphodel with save gives 6, and
        // Elysium with forget gives 4.
        int coins = 6 + coinChange;
        Assert.Equal((coins, coins.ToString()), (PlayerPrefs.GetInt("Coins"), Game.TextCoins.text));
        Assert.True(Game.UINewSoul.activeInHierarchy);
        // The space in the typed name becomes an underscore in the file name.
        var file = Path.Combine(dataFolder, "Old_Man.soul");
        Assert.Equal(action == "save", File.Exists(file));
        if (action == "forget") return;

        using var stream = File.OpenRead(file);
        var soul = (SoulInfo)new BinaryFormatter().Deserialize(stream);
        Assert.Equal(("Old Man", realm), (soul.SoulName, soul.Destination));
        Assert.EndsWith(new[] { "Tartarus.", "Asphodel, unknowing.", "Elysium." }[realm], soul.DestinationText);
        Assert.Equal(new[] { "the sea", "my sister", "nothing", "answer 4", "answer 5", "answer 6" },
            new[] { soul.Answer1, soul.Answer2, soul.Answer3, soul.Answer4, soul.Answer5, soul.Answer6 });
        Assert.Equal(prompts, new[] { soul.Question4, soul.Question5, soul.Question6 });
        Assert.Equal(3, new[] { soul.Question1, soul.Question2, soul.Question3 }.Intersect(Game.JourneyQs).Count());
    }

    [Fact]
    public void SaveThatCannotWriteStillSettlesCoins()
    {
        // Starting with 1 coin, saving from Tartarus adds 1, so coins reach 2 even though the name
        // points into folders that don't exist.
        Cross(0);
        Play("tartarus");
        Answer("yes");
        Answer("no");
        Answer("bread");
        Play("type no/such/folder", "save");
        Assert.Equal("2", Game.TextCoins.text);
        Assert.True(Game.UINewSoul.activeInHierarchy);
    }

    [Fact]
    public void NextSoulEarnsACoinOnTheWayBackThenCrossesAgain()
    {
        // Forgetting from Asphodel leaves 1 coin; the next soul adds 1 on the way back before the
        // crossing starts again at stop 1.
        Cross(0);
        Play("asphodel");
        Answer("yes");
        Answer("no");
        Answer("bread");
        Play("forget", "new soul");
        Assert.Equal("2", Game.TextCoins.text);
        Assert.Equal(Game.JourneyWaypoints[1].position, Game.CameraRig.position);
        Assert.Equal(1f, Game.DistanceTrack.value);
        Assert.Contains(Game.TextPrompt.text, Game.JourneyQs);
    }

    [Fact]
    public void QuitInGameFadesOutBeforeLoadingTitle()
    {
        Play("start");
        // The click is made directly so that frames can be counted from it. At 25 frames (0.5 s)
        // the fade is about halfway and Game is still loaded; by 55 frames Title has loaded.
        Game.ClickedQuit();
        RunFrames(25);
        Assert.Equal("Game", Host.Scene);
        Assert.Equal(0.5f, Host.Fade.canvasGroup.alpha, 0.01f);
        RunFrames(30);
        Assert.Equal("Title", Host.Scene);
    }

    [Fact]
    public void CoinsSurviveARestartOfTheProgram()
    {
        var sample = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "sample.txt"));
        Assert.Contains("coins: 2 ", Run(sample).Split("scene: Game").Last());
        // The second run reads the 2 coins from the file. The second quit ends the program, so
        // "credits" is never read.
        var second = Run("start\nquit\nquit\ncredits\n");
        Assert.Contains("coins: 2 ", second);
        Assert.DoesNotContain("Credits", second);
        // .NET on Linux takes the ApplicationData folder from XDG_CONFIG_HOME, so the child's data
        // lands in soul-ferry under this test's folder.
        Assert.True(File.Exists(Path.Combine(dataFolder, "soul-ferry", "Old_Man.soul")));
    }

    /// <summary>
    /// Runs the example program with its data in this test's folder.
    /// </summary>
    string Run(string input)
    {
        // The host's assembly is run with dotnet. Closing standard input ends the host's loop even
        // if the input never quits.
        var start = new ProcessStartInfo("dotnet", typeof(Host).Assembly.Location) { RedirectStandardInput = true, RedirectStandardOutput = true };
        start.Environment["XDG_CONFIG_HOME"] = dataFolder;
        using var program = Process.Start(start);
        program.StandardInput.Write(input);
        program.StandardInput.Close();
        var output = program.StandardOutput.ReadToEnd();
        program.WaitForExit();
        return output;
    }

    [Fact]
    public void VolumeSetsMasterVolInDecibelsAndMuteRestoresTheLevel()
    {
        // NaN means MasterVol was never set.
        float MasterVol() => Host.Mixer.GetFloat("MasterVol", out var value) ? value : float.NaN;
        Play("volume 0.5");
        // The values match 20·log10 of the slider value: 0.5 gives −6.02 dB, 0.001 gives −60 dB
        // and 1 gives 0 dB.
        Assert.Equal(-6.02f, MasterVol(), 0.01f);
        Play("mute");
        Assert.Equal((0.001f, -60f), (Host.VolumeSlider.value, MathF.Round(MasterVol(), 3)));
        Play("mute");
        Assert.Equal(-6.02f, MasterVol(), 0.01f);
        Play("volume 1");
        Assert.Equal(0f, MasterVol());
    }

    [Fact]
    public void RiverMaterialOffsetFollowsSinAndCosOfItsTimer()
    {
        Play("start");
        var offset = Host.RiverMaterial.GetTextureOffset("_MainTex");
        // One action is 1250 × 0.02 = 25 s, so the expected angle is 0.025 rad, and 0.05 after a
        // second action. Atan2 of x over y recovers it when the offset is (sin, cos) of the angle.
        Assert.Equal(Host.FramesPerAction * Host.Frame * 0.001, Math.Atan2(offset.x, offset.y), 4);
        Play("new soul");
        offset = Host.RiverMaterial.GetTextureOffset("_MainTex");
        Assert.Equal(2 * Host.FramesPerAction * Host.Frame * 0.001, Math.Atan2(offset.x, offset.y), 4);
    }
}
