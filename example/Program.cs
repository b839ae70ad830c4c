// The engine host's part for the three scenes: builds what each Unity scene would hold, with the
// real controllers, runs its frames at 60 a second and takes the user's input as typed commands.
using System;
using System.Globalization;
using Tobii.Gaming;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Entry point of the host: sets player prefs from the arguments, builds the chosen scene, then
/// reads typed commands from standard input until input ends or a command makes the scene ask for
/// another scene.
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        // Arguments after the scene name are NAME=VALUE pairs, stored before Load so they are in
        // place when the scene's first frame runs.
        for (int i = 1; i < args.Length; i++)
        {
            // Splitting into at most two parts keeps any later '=' in the value: "a=b=c" stores
            // key "a" with value "b=c".
            string[] pref = args[i].Split('=', 2);
            PlayerPrefs.SetString(pref[0], pref[1]);
        }
        if (args.Length == 0 || !Load(args[0]))
        {
            Console.WriteLine("Usage: SCENE [NAME=VALUE ...], SCENE one of Balloon, Assessment2, Assessment3");
            return;
        }
        string line;
        // Execute does the work and returns true once a scene load was requested, which ends the
        // loop, as does the end of input.
        while ((line = Console.ReadLine()) != null && !Execute(line))
        {
        }
    }

    /// <summary>
    /// Builds the scene and runs its first frame; false for an unknown scene.
    /// </summary>
    public static bool Load(string scene)
    {
        // EngineHost.Clear drops every object, the set of started behaviours, the time and any
        // requested scene, so each Load starts from nothing.
        EngineHost.Clear();
        // With no gaze, TobiiAPI.GetGazePoint gives a point that is not recent, so each scene
        // starts with the user looking away.
        TobiiAPI.UserGaze = null;
        // The canvas sits at the screen centre, (960, 540) for 1920 by 1080, so its children's
        // local positions are offsets from the centre; a child at (0, -100) is at screen (960,
        // 440).
        GameObject canvas = Create("Canvas", null, Screen.width / 2, Screen.height / 2, Screen.width, Screen.height);
        GameObject prefabs = Create("Prefabs", canvas, 0, 0, 0, 0);
        // An inactive parent keeps the templates below it out of Start and Update and hidden from
        // Find and FindObjectOfType; Instantiate places clones at the root, where they are active.
        prefabs.SetActive(false);
        // The controller's name follows the scene, e.g. "BalloonController", and it sits at the
        // root, outside the canvas.
        GameObject controller = Create(scene + "Controller", null, 0, 0, 0, 0);
        controller.AddComponent<AudioSource>();
        GameObject startPanel = Create("StartPanel", canvas, 0, 0, 800, 400);
        GameObject resultPanel = Create("ResultPanel", canvas, 0, 0, 800, 600);
        // The result panel and its text are built for every scene; the switch hands them to
        // whichever controller it creates.
        Text resultText = Add<Text>("ResultText", resultPanel, 0, 50, 700, 400);
        // Each case sets the controller's public fields in place of a scene editor, and an unknown
        // name returns false; the objects already made stay until the next Load clears them.
        switch (scene)
        {
            case "Balloon":
                BalloonController balloonController = controller.AddComponent<BalloonController>();
                balloonController.SpawnInterval = 1.5f;
                balloonController.BalloonParent = Create("Balloons", canvas, 0, 0, 0, 0);
                balloonController.GazeSpot = Add<Image>("GazeSpot", canvas, 0, 0, 40, 40).gameObject;
                balloonController.startPanel = startPanel;
                balloonController.resultPanel = resultPanel;
                balloonController.resultMessage = resultText;
                Balloon balloon = Add<Image>("Balloon", prefabs, 0, 0, 100, 150).gameObject.AddComponent<Balloon>();
                balloon.RiseSpeed = 200;
                balloonController.BalloonPrefab = balloon.gameObject;
                break;
            case "Assessment2":
                Assessment2Controller assessment2 = controller.AddComponent<Assessment2Controller>();
                assessment2.StartPanel = startPanel;
                assessment2.StartMessage = Add<Text>("StartMessage", startPanel, 0, 50, 700, 100);
                AddButton("Start", startPanel, 0, -100, assessment2.StartAssessmentButtonClicked);
                assessment2.ResultPanel = resultPanel;
                assessment2.ResultText = resultText;
                AddButton("Continue", resultPanel, -150, -250, assessment2.ContinueButtonClicked);
                assessment2.SaveAndContinueButton = AddButton("Save", resultPanel, 150, -250, assessment2.SaveAndContinueButtonClicked);
                // The Done button at (800, -450) from the centre lands at screen (1760, 90), near
                // the bottom right.
                AddButton("Done", canvas, 800, -450, assessment2.DoneButtonClicked);
                // The "cell N" command reaches cells through this object's children, in the order
                // they were parented.
                assessment2.CellGrid = Create("CellGrid", canvas, 0, 0, 1000, 1000);
                GameObject cell = Create("Cell", prefabs, 0, 0, 90, 90);
                cell.AddComponent<Image>();
                cell.AddComponent<Button>();
                CellController cellController = cell.AddComponent<CellController>();
                // The sprites carry names only so that the "show" command can print which shape a
                // cell has.
                cellController.CircleSprite = new Sprite { name = "Circle" };
                cellController.SquareSprite = new Sprite { name = "Square" };
                cellController.TriangleSprite = new Sprite { name = "Triangle" };
                assessment2.CellPrefab = cell;
                break;
            case "Assessment3":
                Assessment3Controller assessment3 = controller.AddComponent<Assessment3Controller>();
                assessment3.Target = Add<Image>("Target", canvas, 0, 0, 150, 150).gameObject;
                assessment3.GazeSpot = Add<Image>("GazeSpot", canvas, 0, 0, 40, 40).gameObject;
                assessment3.RotateSpeed = 180;
                assessment3.StartPanel = startPanel;
                AddButton("Start", startPanel, 0, -100, assessment3.StartAssessmentButtonClicked);
                assessment3.ResultPanel = resultPanel;
                assessment3.ResultText = resultText;
                AddButton("Continue", resultPanel, -150, -250, assessment3.ContinueButtonClicked);
                assessment3.SaveAndContinueButton = AddButton("Save", resultPanel, 150, -250, assessment3.SaveAndContinueButtonClicked);
                break;
            default:
                return false;
        }
        // This first frame calls Start on every active behaviour, then Update, before any command
        // is read.
        EngineHost.RunFrame();
        return true;
    }

    /// <summary>
    /// Runs one command; true once a scene is loaded, which ends the run.
    /// </summary>
    public static bool Execute(string line)
    {
        // Splitting with RemoveEmptyEntries lets words be separated by several spaces; a blank
        // line has no words, goes to the default case and is reported as unknown.
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        try
        {
            switch (words.Length == 0 ? "" : words[0])
            {
                case "key":
                    // The word is parsed as a KeyCode name, e.g. "key Space", and exactly one
                    // frame runs with that key down.
                    EngineHost.RunFrame(Enum.Parse<KeyCode>(words[1]));
                    break;
                case "look":
                    // "look away" clears the gaze and "look 960 540" puts it at the screen centre;
                    // no frame runs until a later key or wait command.
                    TobiiAPI.UserGaze = words[1] == "away" ? (Vector2?)null : new Vector2(Number(words[1]), Number(words[2]));
                    break;
                case "click":
                    GameObject button = GameObject.Find(words[1]);
                    // GameObject.Find only returns active objects, so a hidden button gives null
                    // and Press reports it.
                    Press(button == null ? null : button.GetComponent<Button>(), line);
                    break;
                case "cell":
                    // The index counts CellGrid's children from zero; a bad or missing index
                    // throws and is reported by the catch below.
                    Press(GameObject.Find("CellGrid").transform.GetChild(int.Parse(words[1])).GetComponent<Button>(), line);
                    break;
                case "wait":
                    // Seconds become frames at 60 a second, rounded: "wait 1.5" runs 90 frames,
                    // and the loop stops early once a scene load has been requested.
                    for (int frames = (int)Math.Round(Number(words[1]) * 60); frames > 0 && SceneManager.requestedScene == null; frames--)
                    {
                        EngineHost.RunFrame();
                    }
                    break;
                case "show":
                    Show();
                    break;
                default:
                    Console.WriteLine("Unknown command: " + line);
                    break;
            }
        }
        catch (Exception exception)
        {
            // Any failure, such as a missing word, bad number or unknown key name, is printed and
            // the session continues with the next line.
            Console.WriteLine(line + ": " + exception.Message);
        }
        // The check runs after every command, including one that failed, so a load requested
        // during a frame always ends the run.
        if (SceneManager.requestedScene == null)
        {
            return false;
        }
        Console.WriteLine("Scene loaded: " + SceneManager.requestedScene);
        return true;
    }

    /// <summary>
    /// A click reaches the listeners only when the button exists, is interactable and is active in
    /// the hierarchy; otherwise the command line is echoed with the reason.
    /// </summary>
    private static void Press(Button button, string line)
    {
        if (button != null && button.interactable && button.gameObject.activeInHierarchy)
        {
            button.onClick.Invoke();
        }
        else
        {
            Console.WriteLine(line + ": not shown or not interactable");
        }
    }

    /// <summary>
    /// Prints each active object in creation order, with its sibling index, screen position rounded
    /// to whole pixels, image colour as RGBA hex (opaque white is FFFFFFFF) with any sprite name,
    /// and any text.
    /// </summary>
    private static void Show()
    {
        foreach (GameObject gameObject in EngineHost.Objects)
        {
            if (!gameObject.activeInHierarchy)
            {
                continue;
            }
            Vector3 position = gameObject.transform.position;
            string line = gameObject.name + " #" + gameObject.transform.GetSiblingIndex() + " at " + position.x.ToString("F0") + " " + position.y.ToString("F0");
            Image image = gameObject.GetComponent<Image>();
            if (image != null)
            {
                line += " colour " + ColorUtility.ToHtmlStringRGBA(image.color) + (image.sprite == null ? "" : " sprite " + image.sprite.name);
            }
            Text text = gameObject.GetComponent<Text>();
            if (text != null)
            {
                line += " text: " + text.text;
            }
            Console.WriteLine(line);
        }
    }

    private static float Number(string word)
    {
        // The invariant culture makes "1.5" parse the same whatever the machine's locale.
        return float.Parse(word, CultureInfo.InvariantCulture);
    }

    private static GameObject Create(string name, GameObject parent, float x, float y, float width, float height)
    {
        GameObject gameObject = new GameObject(name);
        // Local position and size are set after parenting, so x and y are offsets from the
        // parent's position.
        gameObject.transform.SetParent(parent == null ? null : parent.transform);
        gameObject.transform.localPosition = new Vector3(x, y, 0);
        ((RectTransform)gameObject.transform).sizeDelta = new Vector2(width, height);
        return gameObject;
    }

    private static T Add<T>(string name, GameObject parent, float x, float y, float width, float height) where T : Component, new()
    {
        return Create(name, parent, x, y, width, height).AddComponent<T>();
    }

    private static Button AddButton(string name, GameObject parent, float x, float y, UnityAction onClick)
    {
        // Every button is 200 by 60 and gets the given method as its only listener.
        Button button = Add<Button>(name, parent, x, y, 200, 60);
        button.onClick.AddListener(onClick);
        return button;
    }
}
