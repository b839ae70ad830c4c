/*
 * Measures how long the gaze takes to reach targets at the four screen corners, using a Tobii gaze
 * tracker. Eight turns each show the target at one corner, four turns in the red color and four in
 * green, in random order. Update smooths each new gaze sample and moves GazeSpot to it; when the
 * point stays inside the target for DwellTime, the turn's duration is appended to its result line
 * and SetupTurn moves on. _index holds the target indices not yet used, and SetupTurn removes each
 * one as it is chosen. After the eighth turn the report is shown and can be saved to the user's
 * result file.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Tobii.Gaming;
using Assets.SimpleLocalization;
using System.Collections.Generic;
using System.IO;

public class Assessment3Controller : MonoBehaviour
{
    public GameObject Target, StartPanel, ResultPanel;
    public Text ResultText;
    public GameObject GazeSpot;
    /// <summary>
    /// Degrees per second that the target spins around z while the gaze is inside it, scaled by
    /// Time.deltaTime.
    /// </summary>
    public float RotateSpeed;
    public Button SaveAndContinueButton;
    /// <summary>
    /// Seconds of continuous gaze inside the target needed to finish a turn.
    /// </summary>
    public float DwellTime = 1.0f;
    /// <summary>
    /// Weight of the previous smoothed point in Smoothify; higher values give a steadier spot that
    /// follows the gaze more slowly.
    /// </summary>
    public float FilterSmoothingFactor = 0.7f;

    private bool _isInside, _hasHistoricPoint, _isAssessmentFinished, _isAssessmentStarted;
    private int _currentTurn, _currentIndex;
    private float _startGazeTime, _startTurnTime;
    private Color _redColor, _greenColor, _targetColor;
    private string _result, _selectedUser, _userProfileDir;
    /// <summary>
    /// Remaining target indices as digits: 1–4 are red targets and 5–8 green. Each digit is removed
    /// once used, so every index is shown exactly once.
    /// </summary>
    private string _index = "12345678";
    /// <summary>
    /// Per-index report lines; slot k collects the corner label and the time for index k+1.
    /// </summary>
    private string[] _results = new string[8];
    private Vector3 _historicPoint;
    private AudioSource _audioSource;
    /// <summary>
    /// Target local positions for upper-left, upper-right, lower-right and lower-left, matching the
    /// UL/UR/LR/LL labels below.
    /// </summary>
    private Vector3[] _positions = new Vector3[4];
    private RectTransform _targetRT;
    private GazePoint _lastGazePoint;
    private Quaternion _originalRotation;

    // Start is called before the first frame update
    void Start()
    {
        // The stored color strings lack the leading '#', so it is added before parsing.
        ColorUtility.TryParseHtmlString("#" + PlayerPrefs.GetString("redColor"), out _redColor);
        ColorUtility.TryParseHtmlString("#" + PlayerPrefs.GetString("greenColor"), out _greenColor);

        _isAssessmentStarted = false;
        StartPanel.SetActive(true);
        _isAssessmentFinished = false;
        ResultPanel.SetActive(false);
        ResultText.text = "";

        _selectedUser = PlayerPrefs.GetString("selectedUser");
        _userProfileDir = PlayerPrefs.GetString("userProfileDir");
        _audioSource = GetComponent<AudioSource>();

        _positions[0] = new Vector3(-700f, 400f, 0f);
        _positions[1] = new Vector3(700f, 400f, 0f);
        _positions[2] = new Vector3(700f, -400f, 0f);
        _positions[3] = new Vector3(-700f, -400f, 0f);

        // Slot k corresponds to index k+1, and each label must match _positions for the same
        // corner.
        _results[0] = LocalizationManager.Localize("Result.UL") + " - ";
        _results[1] = LocalizationManager.Localize("Result.UR") + " - ";
        _results[2] = LocalizationManager.Localize("Result.LR") + " - ";
        _results[3] = LocalizationManager.Localize("Result.LL") + " - ";
        _results[4] = LocalizationManager.Localize("Result.UL") + " - ";
        _results[5] = LocalizationManager.Localize("Result.UR") + " - ";
        _results[6] = LocalizationManager.Localize("Result.LR") + " - ";
        _results[7] = LocalizationManager.Localize("Result.LL") + " - ";


        _targetRT = Target.GetComponent<RectTransform>();
        _originalRotation = Target.transform.rotation;

        _currentTurn = 1;
        // -1 means there was no previous turn; -1 % 4 is -1 in C#, so the corner check in
        // SetupTurn accepts any first pick.
        _currentIndex = -1;
        // Turn 1 is set up here, but _startTurnTime is set again when the start button is pressed,
        // so turn 1 is timed from that press.
        SetupTurn(_currentTurn);
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (!_isAssessmentFinished)
            {
                SceneManager.LoadScene("Main");
            }
        }

        // Gaze is processed only between the start button press and the end of turn 8.
        if (!_isAssessmentStarted)
            return;

        if (_isAssessmentFinished)
            return;

        GazePoint gazePoint = TobiiAPI.GetGazePoint();

        // Takes only samples newer than the last one processed, so a single tracker sample is
        // never smoothed or dwell-checked twice across frames.
        if (gazePoint.IsRecent() && gazePoint.Timestamp > _lastGazePoint.Timestamp + float.Epsilon)
        {
            Vector2 smoothPoint = Smoothify(new Vector3(gazePoint.Screen.x, gazePoint.Screen.y, 0));
            GazeSpot.transform.position = smoothPoint;

            // Converts to the target's local space, so Rect.Contains accounts for the target's
            // position and current rotation.
            Vector2 localGazePoint = _targetRT.InverseTransformPoint(smoothPoint);
            if (_targetRT.rect.Contains(localGazePoint))
            {
                // The dwell timer starts when the gaze enters and restarts whenever it leaves (see
                // the else branch).
                if (!_isInside)
                {
                    _startGazeTime = Time.time;
                    _isInside = true;
                }
                _targetRT.rotation *= Quaternion.Euler(0, 0, RotateSpeed * Time.deltaTime);

                // Turn time is measured from SetupTurn or the start button, not from gaze entry,
                // so it includes DwellTime itself.
                if (Time.time - _startGazeTime >= DwellTime)
                {
                    float turnDuration = Time.time - _startTurnTime;
                    _audioSource.Play();
                    // For example, index 6 (green, upper-right) writes to _results[5].
                    _results[_currentIndex - 1] += turnDuration.ToString("F1") + " seconds\n";

                    if (_currentTurn != 8)
                    {
                        _currentTurn++;
                        SetupTurn(_currentTurn);
                    }
                    else
                    {
                        _isAssessmentFinished = true;

                        // Red indices 1–4 form the left-eye section and green indices 5–8 the
                        // right-eye section; each slot already ends with a newline.
                        _result = LocalizationManager.Localize("Setting.LeftEye") + "\n" + _results[0] + _results[1] + _results[2] + _results[3];
                        _result += LocalizationManager.Localize("Setting.RightEye") + "\n" +_results[4] + _results[5] + _results[6] + _results[7];
                        
                        ResultText.text = _result;
                        if (_selectedUser == "")
                        {
                            SaveAndContinueButton.gameObject.SetActive(false);
                        }
                        ResultPanel.SetActive(true);
                    }
                }
            }
            else
            {
                _isInside = false;
            }
            _lastGazePoint = gazePoint;
        }
    }

    public void StartAssessmentButtonClicked()
    {
        StartPanel.SetActive(false);
        _isAssessmentStarted = true;
        _startTurnTime = Time.time;
    }

    /// <summary>
    /// Picks the next index from the digits left in _index. For turns 1–7, Random.Range(0, 9 -
    /// turn) gives a position inside the remaining string, which has 9 - turn characters; on turn 1
    /// that is 0–7 in "12345678". Draws repeat until index % 4 differs from the previous turn's, so
    /// turns 1–7 never reuse the corner just shown. On turn 8 only one digit remains, and it is
    /// parsed whole.
    /// </summary>
    void SetupTurn(int turn)
    {
        int previousIndex = _currentIndex;
        if (turn < 8)
        {
            do
            {
                _currentIndex = int.Parse(_index.Substring(Random.Range(0, (8 - _currentTurn) + 1), 1));
            } while ((_currentIndex % 4) == (previousIndex % 4));
        }
        else
        {
            _currentIndex = int.Parse(_index);
        }

        Debug.Log(_currentIndex);

        _index = _index.Replace(_currentIndex.ToString(), "");

        // Indices 1–4 show a red target with a green gaze spot, and 5–8 the reverse.
        if (_currentIndex <= 4)
        {
            _targetColor = _redColor;
            GazeSpot.GetComponent<Image>().color = _greenColor;
        }
        else
        {
            _targetColor = _greenColor;
            GazeSpot.GetComponent<Image>().color = _redColor;
        }
        Target.GetComponent<Image>().color = _targetColor;
        // Index 1–4 maps to corner index-1 and 5–8 to index-5, so both colors use the same four
        // corners; the rotation is reset to undo any spin from the previous turn.
        Target.transform.localPosition = _positions[_currentIndex <= 4 ? (_currentIndex - 1) : _currentIndex - 5];
        Target.transform.rotation = _originalRotation;

        // Clears the dwell state so gaze that was inside the previous target does not carry over.
        _isInside = false;
        _startGazeTime = 0;
        _startTurnTime = Time.time;
    }

    /// <summary>
    /// Exponential smoothing: result = point×(1−f) + previous×f. With f = 0.7, a previous x of 100
    /// and a raw x of 200, the result is 130. The first sample seeds the history and passes through
    /// unchanged.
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

    public void ContinueButtonClicked()
    {
        SceneManager.LoadScene("Main");
    }


    public void SaveAndContinueButtonClicked()
    {
        // Uses the same per-user file and "results" list as Assessment2Controller, tagged type
        // "3".
        string path = Path.Combine(_userProfileDir, "Eye Sym Users/" + _selectedUser + ".res");
        ResultStruct resultStruct = new ResultStruct();
        resultStruct.type = "3";
        resultStruct.dateTime = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        resultStruct.result = ResultText.text;

        List<ResultStruct> resultList = ES3.Load<List<ResultStruct>>("results", path);
        resultList.Add(resultStruct);
        ES3.Save("results", resultList, path);
        SceneManager.LoadScene("Main");
    }
}
