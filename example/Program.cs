// Example host: does the part that the Unity engine plays in a built game, on the stand-in engine of
// stubs/. It builds the Title, Game and Credits scenes from the game's classes, setting the fields
// that the engine's editor would set, runs the frames, and hands on the player's actions, one a line
// from standard input.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Host
{
    /// <summary>
    /// One frame's length, and the frames run after each action: 25 s, for the longest leg (a later
    /// soul's return, turn and crossing take about 24 s at TransitionSpeed 0.3).
    /// </summary>
    public const float Frame = 0.02f;
    public const int FramesPerAction = 1250;

    /// <summary>
    /// Assets, which outlive the scenes.
    /// </summary>
    public static readonly AudioMixer Mixer = new AudioMixer();
    public static readonly Material RiverMaterial = new Material();

    public static string Scene;
    public static GameState Game;
    public static FadePanel Fade;
    public static Slider VolumeSlider;

    /// <summary>
    /// The scene's buttons by their labels, each with the handler that it clicks.
    /// </summary>
    static readonly Dictionary<string, (Button button, Action click)> buttons = new Dictionary<string, (Button, Action)>();

    public static void Main()
    {
        Console.WriteLine(Start());
        string line;
        while (!Application.hasQuit && (line = Console.ReadLine()) != null)
            Console.WriteLine(Act(line));
    }

    /// <summary>
    /// Loads Title, as a built game starts.
    /// </summary>
    public static string Start()
    {
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        Engine.BuildScene = Build;
        SceneManager.LoadScene("Title");
        return RunFrames();
    }

    public static string Act(string line)
    {
        if (line.StartsWith("type "))
        {
            // Typing goes into the selected field while its panel is shown.
            if (InputField.selected?.gameObject.activeInHierarchy == true)
                InputField.selected.text += line.Substring(5);
        }
        else if (line.StartsWith("volume ") && Scene == "Title" && float.TryParse(line.Substring(7), out var level))
            VolumeSlider.value = level;
        else if (buttons.TryGetValue(line, out var pressed))
        {
            // The UI passes a click on only while the button is shown and interactable.
            if (pressed.button.gameObject.activeInHierarchy && pressed.button.interactable)
                pressed.click();
        }
        else
            return "actions: " + string.Join(", ", buttons.Keys) + ", type TEXT" + (Scene == "Title" ? ", volume V" : "");
        return RunFrames();
    }

    static string RunFrames()
    {
        for (int i = 0; i < FramesPerAction; i++)
            Engine.RunFrame(Frame);
        return Screen();
    }

    /// <summary>
    /// What the screen shows.
    /// </summary>
    public static string Screen()
    {
        var lines = new List<string> { "scene: " + Scene };
        if (Scene == "Game")
        {
            var panels = new[] { Game.UINewSoul, Game.UITextInput, Game.UIQuestion, Game.UIName, Game.UIDestination };
            lines.Add("panels: " + string.Join(" ", panels.Where(p => p.activeInHierarchy).Select(p => p.name)));
            if (Game.UITextInput.activeInHierarchy)
                lines.Add("prompt: " + Game.TextPrompt.text);
            if (InputField.selected?.gameObject.activeInHierarchy == true)
                lines.Add("typed: " + InputField.selected.text);
            lines.Add($"coins: {Game.TextCoins.text}  distance: {Game.DistanceTrack.value:0.00}  rig: {Game.CameraRig.position}");
        }
        var locked = buttons.Where(b => b.Value.button.gameObject.activeInHierarchy && !b.Value.button.interactable);
        lines.Add("can't click: " + string.Join(", ", locked.Select(b => b.Key)));
        if (Scene == "Game")
            lines.Add($"fade: {Fade.canvasGroup.alpha:0.00}  river offset: {RiverMaterial.GetTextureOffset("_MainTex")}");
        Mixer.GetFloat("MasterVol", out var volume);
        lines.Add($"MasterVol: {volume:0.00} dB");
        return string.Join(Environment.NewLine, lines);
    }

    static void Build(string scene)
    {
        Scene = scene;
        buttons.Clear();
        if (scene == "Game")
        {
            BuildGame();
            return;
        }
        var menu = new GameObject("Menu").AddComponent<TitleInteraction>();
        if (scene == "Credits")
        {
            Add("back", null, menu.BackToTitle);
            return;
        }
        new GameObject("TransitionManager").AddComponent<TransitionManager>();
        Add("start", null, menu.StartGame);
        Add("credits", null, menu.Credits);
        Add("quit", null, menu.QuitGame);
        var volume = new GameObject("Volume").AddComponent<Volume>();
        volume.masterVol = Mixer;
        volume.VolumeSlider = VolumeSlider = Make<Slider>("VolumeSlider", null);
        VolumeSlider.value = 1;
        VolumeSlider.onValueChanged = volume.VolumeChanged;
        Add("mute", null, volume.ToggleMute);
    }

    static void BuildGame()
    {
        var game = Game = new GameObject("GameState").AddComponent<GameState>();
        game.UINewSoul = Panel("UINewSoul", null);
        game.UITextInput = Panel("UITextInput", null);
        game.UIQuestion = Panel("UIQuestion", game.UITextInput);
        game.UIName = Panel("UIName", game.UITextInput);
        game.UIDestination = Panel("UIDestination", null);
        game.TextPrompt = Make<Text>("TextPrompt", game.UITextInput);
        game.InputAnswer = Make<InputField>("InputAnswer", game.UIQuestion);
        game.ButtonAnswer = Add("answer", game.UIQuestion, game.ClickedQuestion);
        Add("clear", game.UIQuestion, game.ClickedClear);
        game.InputName = Make<InputField>("InputName", game.UIName);
        game.ButtonSave = Add("save", game.UIName, game.ClickedSave);
        Add("forget", game.UIName, game.ClickedForget);
        Add("new soul", game.UINewSoul, game.ClickedNewSoul);
        Add("tartarus", game.UIDestination, () => game.ClickedDestination(0));
        Add("asphodel", game.UIDestination, () => game.ClickedDestination(1));
        game.ButtonElysium = Add("elysium", game.UIDestination, () => game.ClickedDestination(2));
        Add("quit", null, game.ClickedQuit);

        game.SoulCorpse = Panel("SoulCorpse", null);
        game.TextCoins = Make<Text>("TextCoins", null);
        game.DistanceTrack = Make<Slider>("DistanceTrack", null);
        Fade = Make<FadePanel>("FadePanel", null);
        Fade.canvasGroup = Fade.gameObject.AddComponent<CanvasGroup>();
        game.FadePanel = Fade.gameObject;
        Make<AnimateMaterial>("River", null).mat = RiverMaterial;

        game.CameraRig = Pose("CameraRig", 0, 0, 0);
        game.CameraTransform = Pose("Camera", 0, -6, 0);
        game.CameraPositions = new[] { Pose("DestinationView", 0, -9, 30), Pose("QuestionView", 1, -4, 0), Pose("IdleView", -1, -7, -20) };
        game.JourneyWaypoints = Enumerable.Range(0, 5).Select(i => Pose("Journey" + i, 0, 10 * i, 0)).Append(Pose("Journey5", 5, -5, 180)).ToArray();
        game.TartarusWaypoints = Realm("Tartarus", -1);
        game.AsphodelWaypoints = Realm("Asphodel", 0);
        game.ElysiumWaypoints = Realm("Elysium", 1);

        game.JourneyQs = new[] { "What did you love most?", "Whom did you leave behind?", "What do you regret?", "What was your trade?" };
        game.TartarusQs = new[] { "Whom did you wrong?", "Do you repent?", "What did you take that was not yours?" };
        game.AsphodelQs = new[] { "What would you forget?", "Were you content?", "What was your last meal?" };
        game.ElysiumQs = new[] { "What was your greatest deed?", "Whom did you save?", "What song shall be sung of you?" };
    }

    static Button Add(string label, GameObject panel, Action click)
    {
        var button = Make<Button>(label, panel);
        buttons[label] = (button, click);
        return button;
    }

    static T Make<T>(string name, GameObject parent) where T : Component, new() => Child(name, parent).AddComponent<T>();

    static GameObject Child(string name, GameObject parent)
    {
        var child = new GameObject(name);
        child.transform.parent = parent?.transform;
        return child;
    }

    /// <summary>
    /// A panel, hidden until the game shows it.
    /// </summary>
    static GameObject Panel(string name, GameObject parent)
    {
        var panel = Child(name, parent);
        panel.SetActive(false);
        return panel;
    }

    /// <summary>
    /// A made-up pose at (x, 0, z), turned by yaw degrees about the vertical axis.
    /// </summary>
    static Transform Pose(string name, float x, float z, float yaw)
    {
        var pose = new GameObject(name).transform;
        pose.position = pose.localPosition = new Vector3(x, 0, z);
        pose.rotation = pose.localRotation = new Quaternion(0, MathF.Sin(yaw * MathF.PI / 360), 0, MathF.Cos(yaw * MathF.PI / 360));
        return pose;
    }

    /// <summary>
    /// Four waypoints beyond the destination stop, to the left (side -1), ahead (0) or right (1).
    /// </summary>
    static Transform[] Realm(string name, int side) =>
        Enumerable.Range(0, 4).Select(i => Pose(name + i, side * 10 * (i + 1), 50 + 10 * i, side * 45)).ToArray();
}
