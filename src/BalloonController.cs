/*
 * Runs a timed balloon game. Space starts play, and a balloon is spawned under BalloonParent every
 * SpawnInterval seconds until the PlayerPrefs "playTime" seconds have passed. The total in the
 * static hits is then shown. The gaze spot follows smoothed Tobii gaze on every frame, both before
 * and after play.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Tobii.Gaming;
using Assets.SimpleLocalization;

public class BalloonController : MonoBehaviour
{
    public float SpawnInterval;
    public GameObject BalloonPrefab, BalloonParent, GazeSpot, startPanel, resultPanel;
    public Text resultMessage;
    /// <summary>
    /// Static, so it keeps its value across scene loads; Start resets it to 0 each time the scene
    /// opens, and the final score reads it.
    /// </summary>
    public static int hits;
    public float FilterSmoothingFactor = 0.7f;

    private bool _startGame, _timeIsUp, _hasHistoricPoint;
    private float _timeSinceSpawn, _startTime, _playTime;
    private Vector3 _historicPoint;
    private GazePoint _lastGazePoint;
    private AudioSource _audioSource;

    // Start is called before the first frame update
    void Start()
    {
        hits = 0;
        _startGame = false;
        _hasHistoricPoint = false;
        // Starting at 1 second means the first balloon appears on the first played frame whenever
        // SpawnInterval is at most 1.
        _timeSinceSpawn = 1.0f;
        _playTime = PlayerPrefs.GetInt("playTime");
        _audioSource = GetComponent<AudioSource>();

        startPanel.SetActive(true);
        resultPanel.SetActive(false);
    }

    // Update is called once per frame
    void Update()
    {
        // Gaze tracking runs before the start and time-up checks, so the spot keeps moving while
        // the start and result panels are shown.
        GazePoint gazePoint = TobiiAPI.GetGazePoint();

        if (gazePoint.IsRecent() && gazePoint.Timestamp > _lastGazePoint.Timestamp + float.Epsilon)
        {
            GazeSpot.transform.position = Smoothify(new Vector3(gazePoint.Screen.x, gazePoint.Screen.y, 0));
            _lastGazePoint = gazePoint;
        }

        // Escape leaves at any time, including after the result is shown.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            SceneManager.LoadScene("Main");
        }

        if (_timeIsUp)
            return;

        if (Input.GetKeyDown(KeyCode.Space) && !_startGame)
        {
            _startGame = true;
            _startTime = Time.time;
            startPanel.SetActive(false);
            // Returning here skips the time check and spawning on the frame play starts.
            return;
        }

        // _playTime comes from an int setting in seconds; for example, 60 ends play once more than
        // 60 s have passed since Space was pressed.
        if (_startGame && Time.time - _startTime > _playTime)
        {
            _timeIsUp = true;
            resultMessage.text =  LocalizationManager.Localize("Result.TotalHits") + " : " +  hits.ToString();
            resultPanel.SetActive(true);
            _audioSource.Play();
            return;
        }

        if (!_startGame)
            return;

        // Accumulates frame time; SpawnNewBalloon resets it, so at most one balloon spawns per
        // frame.
        _timeSinceSpawn += Time.deltaTime;
        if (_timeSinceSpawn >= SpawnInterval)
        {
            SpawnNewBalloon();
        }
    }

    private void SpawnNewBalloon()
    {
        Debug.Log("spawning");
        GameObject newBalloon = Instantiate(BalloonPrefab);
        newBalloon.transform.SetParent(BalloonParent.transform);
        newBalloon.transform.localScale = new Vector3(1.2f, 1.2f, 1.2f);
        // Random x within ±800 local units at a fixed y of -600.
        newBalloon.transform.localPosition = new Vector3(Random.Range(-800f, 800f), -600, 0);
        _timeSinceSpawn = 0;
    }
    /// <summary>
    /// Same exponential smoothing as Assessment3Controller: with f = 0.7, a previous value of 100
    /// and a raw value of 200, the result is 130.
    /// </summary>
    private Vector2 Smoothify(Vector3 point)
    {
        if (!_hasHistoricPoint)
        {
            _historicPoint = point;
            _hasHistoricPoint = true;
        }

        Vector3 smoothPoint = new Vector3(point.x * (1 - FilterSmoothingFactor) + _historicPoint.x * FilterSmoothingFactor,
                                            point.y * (1 - FilterSmoothingFactor) + _historicPoint.y * FilterSmoothingFactor,
                                            0);
        _historicPoint = smoothPoint;
        return smoothPoint;
    }
}
