/*
 * Tests drive the game's scenes through `Program.Load` and `Program.Execute` command strings (key,
 * click, cell, look, wait), then read the outcome from named scene objects, static counters and a
 * user results file. The scene, PlayerPrefs, `SceneManager.requestedScene` and
 * `BalloonController.hits` are shared static state, so parallel test runs are turned off below.
 * Every test starts with `Load`, which resets the prefs before the scene is set up.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Plays the scenes through the host example's own scene setup and commands.
/// </summary>
public class ScenesTests
{
    private static void Load(string scene, params string[] prefs)
    {
        // Clearing first keeps prefs written by an earlier test out of this scene.
        PlayerPrefs.DeleteAll();
        foreach (string pref in prefs.Concat(new[] { "redColor=FF0000", "greenColor=00FF00" }))
        {
            // The key is the text before the first '=' and the value is everything after it, so a
            // path value that contains '=' stays whole; for example "userProfileDir=C:\a=b" gives
            // the value "C:\a=b".
            PlayerPrefs.SetString(pref.Split('=')[0], pref.Substring(pref.IndexOf('=') + 1));
        }
        Assert.True(Program.Load(scene));
    }

    /// <summary>
    /// Runs the commands; true once a scene is loaded.
    /// </summary>
    private static bool Run(params string[] lines)
    {
        // `Execute` is called before the `||`, so every line still runs after an earlier one has
        // loaded a scene.
        return lines.Aggregate(false, (loaded, line) => Program.Execute(line) || loaded);
    }

    private static string Text(string name)
    {
        return GameObject.Find(name).GetComponent<Text>().text;
    }

    private static bool Shown(string name)
    {
        // Unity's `Find` returns null for inactive or missing objects, so a hidden panel counts as
        // not shown.
        return GameObject.Find(name) != null;
    }

    /// <summary>
    /// A user folder for userProfileDir, with the user file holding one result when asked.
    /// </summary>
    private static string UserDir(bool withFile)
    {
        // Only a name is made here; without `withFile` no folder exists, which lets the
        // Save-failure test check that none is created.
        string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        if (withFile)
        {
            Directory.CreateDirectory(Path.Combine(dir, "Eye Sym Users"));
            // The one old result means a successful save leaves two entries, and `AssertSaved`
            // checks the new one at index 1.
            File.WriteAllText(SavedFile(dir), "{\"results\":[{\"type\":\"3\",\"dateTime\":\"2026-01-01 10:00:00\",\"result\":\"old\"}]}");
        }
        return dir;
    }

    private static string SavedFile(string dir)
    {
        return Path.Combine(dir, "Eye Sym Users", "ann.res");
    }

    private static void AssertSaved(string dir, string type, string result)
    {
        JArray results = (JArray)JObject.Parse(File.ReadAllText(SavedFile(dir)))["results"];
        Assert.Equal(2, results.Count);
        Assert.Equal(type, (string)results[1]["type"]);
        Assert.Equal(result, (string)results[1]["result"]);
        // A successful save also asks for the Main scene.
        Assert.Equal("Main", SceneManager.requestedScene);
    }

    private static List<int> Cells(Func<Image, bool> match)
    {
        Transform grid = GameObject.Find("CellGrid").transform;
        // Returns the child indices 0 to 99 of the grid that match, and these become the "cell N"
        // commands.
        return Enumerable.Range(0, 100).Where(i => match(grid.GetChild(i).GetComponent<Image>())).ToList();
    }

    /// <summary>
    /// Read before Start, while the start message shows.
    /// </summary>
    private static Func<Image, bool> IsTarget()
    {
        string message = Text("StartMessage");
        // The message is captured now because it may be gone once Start is clicked; a cell counts
        // as a target when its lowercased sprite name appears in the message.
        return cell => message.Contains(cell.sprite.name.ToLower());
    }

    [Fact]
    public void BalloonsLookedAtPopAndTheResultCountsThem()
    {
        Load("Balloon", "playTime=5");
        Run("key Space", "wait 1");
        Vector3 balloon = GameObject.Find("Balloon(Clone)").transform.position;
        Run("look " + (int)balloon.x + " " + (int)balloon.y, "wait 0.05");
        Assert.Equal(1, BalloonController.hits);
        Assert.Null(GameObject.Find("Balloon(Clone)"));
        Assert.Equal((int)balloon.x, GameObject.Find("GazeSpot").transform.position.x);
        Assert.False(Shown("ResultPanel"));

        // The waits so far are 1, 0.05 and 4.5 seconds, 5.55 in all, which passes the 5-second
        // play time, so the result is shown.
        Run("look away", "wait 4.5");
        Assert.Equal("Total hits : 1", Text("ResultText"));
        Assert.True(GameObject.Find("BalloonController").GetComponent<AudioSource>().isPlaying);
    }

    [Fact]
    public void Assessment2OpensTheResultAtTheThirtiethTargetFound()
    {
        Load("Assessment2");
        Func<Image, bool> isTarget = IsTarget();
        List<int> targets = Cells(isTarget);
        Assert.Equal(30, targets.Count);
        // A miss comes first and the first target is clicked twice; the result only opens at the
        // 30th distinct target, so neither extra click is counted.
        Run("click Start", "cell " + Cells(cell => !isTarget(cell))[0], "cell " + targets[0], "cell " + targets[0]);
        Run(targets.Skip(1).Take(28).Select(cell => "cell " + cell).ToArray());
        Assert.False(Shown("ResultPanel"));

        Run("cell " + targets[29]);
        Assert.Contains("Hit rate : 100%\n\nLeft eye\nEasy 100%, Moderate 100%, Difficult 100%\n\nRight eye\nEasy 100%, Moderate 100%, Difficult 100%", Text("ResultText"));
        Assert.False(Shown("Save"));
        Assert.False(Run("key Escape"));
        Assert.True(Run("click Continue"));
    }

    [Fact]
    public void Assessment2DoneShowsTheRatesOfTheHitsSoFarAndSaves()
    {
        string dir = UserDir(true);
        Load("Assessment2", "selectedUser=ann", "userProfileDir=" + dir);
        Func<Image, bool> isTarget = IsTarget();
        int redEasy = Cells(cell => isTarget(cell) && cell.color.Equals(new Color(1, 0, 0)))[0];
        Run("click Start", "cell " + redEasy, "click Done");
        string result = Text("ResultText");
        // One target hit out of 30 is 3.33%, shown here as 3%.
        Assert.Contains("Hit rate : 3%\n\nLeft eye\nEasy 20%, Moderate 0%, Difficult 0%\n\nRight eye\nEasy 0%,", result);
        Assert.False(Run("key Escape"));

        Assert.True(Run("click Save"));
        AssertSaved(dir, "2", result);
    }

    [Fact]
    public void SaveWithoutTheUserFileFailsAndMakesNoFile()
    {
        string dir = UserDir(false);
        Load("Assessment2", "selectedUser=ann", "userProfileDir=" + dir);
        // `Run` stays false because the failed save never loads another scene.
        Assert.False(Run("click Start", "click Done", "click Save"));
        Assert.False(File.Exists(SavedFile(dir)));
    }

    [Fact]
    public void EscapeLeavesARunningAssessment()
    {
        foreach (string scene in new[] { "Assessment2", "Assessment3" })
        {
            Load(scene);
            Assert.True(Run("click Start", "key Escape"));
            Assert.Equal("Main", SceneManager.requestedScene);
        }
    }

    /// <summary>
    /// Each turn waits a different time before looking, so each reported time tells its turn.
    /// Time before Start does not count.
    /// </summary>
    [Fact]
    public void Assessment3ReportsEachCornersTimeUnderItsLabel()
    {
        string dir = UserDir(true);
        Load("Assessment3", "selectedUser=ann", "userProfileDir=" + dir);
        Run("wait 3", "click Start");
        Dictionary<(bool left, string corner), float> searchTimes = new Dictionary<(bool left, string corner), float>();
        string previousCorner = "";
        for (int turn = 1; turn <= 8; turn++)
        {
            GameObject target = GameObject.Find("Target");
            Vector3 position = target.transform.position;
            // Screen quadrants are split at 960 and 540.
            string corner = (position.y > 540 ? "Upper" : "Lower") + (position.x < 960 ? " left" : " right");
            if (turn < 8)
            {
                // The eighth turn is not checked for a repeated corner.
                Assert.NotEqual(previousCorner, corner);
            }
            previousCorner = corner;
            // A red channel of 1 is filed under the left eye, keyed with the wait that this turn
            // will use.
            searchTimes[(target.GetComponent<Image>().color.r == 1, corner)] = turn * 0.5f;
            // Looking at the centre first breaks any dwell; the 1.2-second wait lets the dwell on
            // the target finish the turn.
            Run("look 960 540", "wait " + turn * 0.5f, "look " + (int)position.x + " " + (int)position.y, "wait 1.2");
        }

        string result = Text("ResultText");
        string[] eyes = result.Split("Right eye");
        foreach (KeyValuePair<(bool left, string corner), float> searchTime in searchTimes)
        {
            string eye = searchTime.Key.left ? eyes[0] : eyes[1];
            float reported = float.Parse(Regex.Match(eye, searchTime.Key.corner + " - ([0-9.,]+) seconds").Groups[1].Value);
            // The reported time covers the wait plus the dwell, so turn 3, which waits 1.5
            // seconds, must report between 2.5 and 3.0.
            Assert.InRange(reported, searchTime.Value + 1, searchTime.Value + 1.5f);
        }
        Assert.False(Run("key Escape"));
        Assert.True(Run("click Save"));
        AssertSaved(dir, "3", result);
    }

    [Fact]
    public void Assessment3TurnEndsOnlyAfterAContinuousDwellOnTheSmoothedGaze()
    {
        Load("Assessment3");
        Run("click Start", "look 0 0", "wait 0.02", "look 100 0", "wait 0.04");
        // After looking at 0 and then at 100, the spot sits at 51 rather than 100, which shows the
        // gaze position is smoothed.
        Assert.Equal(51, GameObject.Find("GazeSpot").transform.position.x, 0.01);

        Vector3 target = GameObject.Find("Target").transform.position;
        string look = "look " + (int)target.x + " " + (int)target.y;
        // A 0.9-second dwell followed by looking away does not end the turn.
        Run(look, "wait 0.9", "look away", "wait 2");
        Assert.Equal(target, GameObject.Find("Target").transform.position);
        // A fresh 0.9-second dwell after the interruption is still too short.
        Run("look 960 540", "wait 0.5", look, "wait 0.9");
        Assert.Equal(target, GameObject.Find("Target").transform.position);
        // Another 0.3 seconds makes 1.2 seconds of unbroken dwell, and only then does the target
        // move.
        Run("wait 0.3");
        Assert.NotEqual(target, GameObject.Find("Target").transform.position);
    }
}
