/*
 * Runs a timed visual search. Start picks one of three shapes as the target, and GenerateCells
 * lays out a 100-cell grid holding 30 targets and 70 distractors. CellIsClicked receives a cell's
 * shape and color and counts target hits by color. When hits reach _totalTargets, or
 * DoneButtonClicked ends the test early, formResult builds a localized report of completion time,
 * overall hit rate and per-color rates, which is shown in ResultPanel. formResult measures time
 * from the moment StartAssessmentButtonClicked records. SaveAndContinueButtonClicked appends the
 * report to the selected user's result file.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Assets.SimpleLocalization;
using System.Collections.Generic;
using System.IO;

public class Assessment2Controller : MonoBehaviour
{
    public GameObject StartPanel;
    public Text StartMessage;
    public GameObject ResultPanel;
    public Text ResultText;
    public GameObject CellGrid;
    public GameObject CellPrefab;
    public Button SaveAndContinueButton;

    /// <summary>
    /// One grid slot's planned content; isUsed marks slots already assigned, so the random filling
    /// never places two items in one slot.
    /// </summary>
    private struct CellStruct
    {
        public Shape cellShape;
        public ColorCode cellColor;
        public bool isUsed;
    }

    private Shape _targetShape, _shape1, _shape2;
    /// <summary>
    /// Hit counters, one for each of the six ColorCode values; formResult divides each by
    /// _totalTargets / 6.
    /// </summary>
    private int _hitCount, _redEasyHitCount, _redMediumHitCount, _redDifficultHitCount,
                _greenEasyHitCount, _greenMediumHitCount, _greenDifficultHitCount, _totalTargets;
    private bool _isAssessmentFinished;
    private float _startTime;
    private string _result, _selectedUser, _userProfileDir;
    private AudioSource _audioSource;
    private CellStruct[] _cellStructure;


    void Start()
    {
        _hitCount = 0;
        _redEasyHitCount = 0;
        _redMediumHitCount = 0;
        _redDifficultHitCount = 0;
        _greenEasyHitCount = 0;
        _greenMediumHitCount = 0;
        _greenDifficultHitCount = 0;
        // Must equal the 30 target cells GenerateCells places (5 rounds × 6 colors); both the
        // finish check and the per-color percentages depend on it.
        _totalTargets = 30;
        _isAssessmentFinished = false;
        _audioSource = GetComponent<AudioSource>();
        _selectedUser = PlayerPrefs.GetString("selectedUser");
        _userProfileDir = PlayerPrefs.GetString("userProfileDir");

        ResultPanel.SetActive(false);
        StartPanel.SetActive(true);

        // Integer Random.Range excludes the upper bound, so this yields 1, 2 or 3; the two shapes
        // not chosen become the distractors _shape1 and _shape2.
        switch (Random.Range(1, 4))
        {
            case 1:
                _targetShape = Shape.Circle;
                _shape1 = Shape.Square;
                _shape2 = Shape.Triangle;
                StartMessage.text = LocalizationManager.Localize("Assess.FindCircles");
                break;
            case 2:
                _targetShape = Shape.Square;
                _shape1 = Shape.Circle;
                _shape2 = Shape.Triangle;
                StartMessage.text = LocalizationManager.Localize("Assess.FindSquares");
                break;
            case 3:
                _targetShape = Shape.Triangle;
                _shape1 = Shape.Circle;
                _shape2 = Shape.Square;
                StartMessage.text = LocalizationManager.Localize("Assess.FindTriangles");
                break;
        }

        // The grid is built after the target shape is chosen, because FillCell and the distractor
        // loop read _targetShape, _shape1 and _shape2.
        GenerateCells();
    }


    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // Escape leaves only while the assessment runs; once it has finished, the result
            // panel's buttons are the way out.
            if (!_isAssessmentFinished)
            { 
                SceneManager.LoadScene("Main");
            }
        }
    }
    /// <summary>
    /// Draws random indices from 0 to 99 until one is free; GenerateCells makes exactly 100
    /// placements, so the last calls may need many retries.
    /// </summary>
    int FindEmptyCell()
    {
        int cellNum;
        do
        {
            cellNum = Random.Range(0, 100);
        } while (_cellStructure[cellNum].isUsed);
        return cellNum;
    }

    /// <summary>
    /// Places one target-shape cell of the given color in a random free slot.
    /// </summary>
    void FillCell(ColorCode colorCode)
    {
        int cellNum = FindEmptyCell();
        
        _cellStructure[cellNum].isUsed = true;
        _cellStructure[cellNum].cellShape = _targetShape;
        _cellStructure[cellNum].cellColor = colorCode;
    }

    void GenerateCells()
    {
        // Resets the layout so that every slot starts unused.
        _cellStructure = new CellStruct[100];

        int cellNum;
        for (int i = 0; i < 100; i++)
        {
            _cellStructure[i] = new CellStruct();
            _cellStructure[i].isUsed = false;
        }

        // 5 rounds × 6 colors = 30 targets, 5 per color, which is what makes _totalTargets / 6 the
        // per-color denominator.
        for (int i = 0; i < 5; i++)
        {
            FillCell(ColorCode.Red_Easy);
            FillCell(ColorCode.Red_Medium);
            FillCell(ColorCode.Red_Difficult);
            FillCell(ColorCode.Green_Easy);
            FillCell(ColorCode.Green_Medium);
            FillCell(ColorCode.Green_Difficult);
        }

        // The remaining 70 slots get a distractor shape, chosen 50/50 between the two non-target
        // shapes, and one of the six colors with equal chance; distractor colors are never scored.
        for (int i = 0; i < 70; i++)
        {
            cellNum = FindEmptyCell();

            _cellStructure[cellNum].isUsed = true;
            if (Random.Range(0, 2) == 0)
            {
                _cellStructure[cellNum].cellShape = _shape1;
            }
            else
            {
                _cellStructure[cellNum].cellShape = _shape2;
            }
            switch (Random.Range(0, 6))
            {
                case 0:
                    _cellStructure[cellNum].cellColor = ColorCode.Red_Easy;
                    break;
                case 1:
                    _cellStructure[cellNum].cellColor = ColorCode.Red_Medium;
                    break;
                case 2:
                    _cellStructure[cellNum].cellColor = ColorCode.Red_Difficult;
                    break;
                case 3:
                    _cellStructure[cellNum].cellColor = ColorCode.Green_Easy;
                    break;
                case 4:
                    _cellStructure[cellNum].cellColor = ColorCode.Green_Medium;
                    break;
                case 5:
                    _cellStructure[cellNum].cellColor = ColorCode.Green_Difficult;
                    break;
            }
        }

        // Cells are instantiated in slot order 0–99 under CellGrid; scale is reset to 1 after
        // SetParent so each cell keeps the prefab's size inside the grid.
        for (int i = 0; i < 100; i++)
        {
            GameObject newCell = Instantiate(CellPrefab);
            newCell.transform.SetParent(CellGrid.transform);
            newCell.transform.localScale = new Vector3(1, 1, 1);
            newCell.GetComponentInChildren<CellController>().SetCellShape(_cellStructure[i].cellShape);
            newCell.GetComponentInChildren<CellController>().SetCellColor(_cellStructure[i].cellColor);
        }
    }

    /// <summary>
    /// Returns true only for a click on the target shape while the test is running, so the caller
    /// can tell counted hits from ignored clicks.
    /// </summary>
    public bool CellIsClicked(Shape cellShape, ColorCode cellColor)
    {
        if (_isAssessmentFinished)
            return false;

        if (cellShape != _targetShape)
            return false;

        _hitCount++;
        _audioSource.Play();

        // Adds the hit to its color's counter; for example, a Green_Medium target raises
        // _greenMediumHitCount.
        switch (cellColor)
        {
            case ColorCode.Red_Easy:
                _redEasyHitCount++;
                break;
            case ColorCode.Red_Medium:
                _redMediumHitCount++;
                break;
            case ColorCode.Red_Difficult:
                _redDifficultHitCount++;
                break;
            case ColorCode.Green_Easy:
                _greenEasyHitCount++;
                break;
            case ColorCode.Green_Medium:
                _greenMediumHitCount++;
                break;
            case ColorCode.Green_Difficult:
                _greenDifficultHitCount++;
                break;

        }

        // Reaching 30 hits ends the test with the same steps as DoneButtonClicked.
        if (_hitCount == _totalTargets)
        {
            formResult();

            ResultText.text = _result;
            // With no selected user there is no profile file to save into, so only the plain
            // continue button remains.
            if (_selectedUser == "")
            {
                SaveAndContinueButton.gameObject.SetActive(false);
            }
            ResultPanel.SetActive(true);
            _isAssessmentFinished = true;
        }

        return true;
    }

    public void StartAssessmentButtonClicked()
    {
        // Time.time at this press is the zero point for the completion time computed in
        // formResult.
        _startTime = Time.time;
        StartPanel.SetActive(false);
    }

    /// <summary>
    /// Builds the report text into _result. For example, 30 hits in 42.37 s shows 42.4 seconds and
    /// a 100% hit rate, and 3 Red_Easy hits give 3 / (30 / 6) × 100 = 60%. Red counts are listed
    /// under the left-eye heading and green counts under the right-eye heading.
    /// </summary>
    void formResult()
    {
        float totalDuration = Time.time - _startTime;
        _result = LocalizationManager.Localize("Result.CompletionTime") + " : " + totalDuration.ToString("F1") + LocalizationManager.Localize("Result.Seconds") + "\n";
        _result += LocalizationManager.Localize("Result.HitRate") + " : " + ((float)_hitCount / _totalTargets * 100).ToString("F0") + "%\n\n";

        _result += LocalizationManager.Localize("Setting.LeftEye") + "\n";
        // _totalTargets / 6 is integer division and gives 5; the float cast on the numerator keeps
        // the quotient fractional.
        _result += LocalizationManager.Localize("Setting.Easy") + " " + ((float)_redEasyHitCount / (_totalTargets / 6) * 100).ToString("F0") + "%, ";
        _result += LocalizationManager.Localize("Setting.Moderate") + " " + ((float)_redMediumHitCount / (_totalTargets / 6) * 100).ToString("F0") + "%, ";
        _result += LocalizationManager.Localize("Setting.Difficult") + " " + ((float)_redDifficultHitCount / (_totalTargets / 6) * 100).ToString("F0") + "%\n\n";

        _result += LocalizationManager.Localize("Setting.RightEye") + "\n";
        _result += LocalizationManager.Localize("Setting.Easy") + " " + ((float)_greenEasyHitCount / (_totalTargets / 6) * 100).ToString("F0") + "%, ";
        _result += LocalizationManager.Localize("Setting.Moderate") + " " + ((float)_greenMediumHitCount / (_totalTargets / 6) * 100).ToString("F0") + "%, ";
        _result += LocalizationManager.Localize("Setting.Difficult") + " " + ((float)_greenDifficultHitCount / (_totalTargets / 6) * 100).ToString("F0") + "%";
    }

    /// <summary>
    /// Ends the test early with whatever hits have been counted, so the hit rate and per-color
    /// rates can be below 100%.
    /// </summary>
    public void DoneButtonClicked()
    {
        formResult();

        ResultText.text = _result;
        if (_selectedUser == "")
        {
            SaveAndContinueButton.gameObject.SetActive(false);
        }
        ResultPanel.SetActive(true);
        _isAssessmentFinished = true;
    }

    public void ContinueButtonClicked()
    {
        SceneManager.LoadScene("Main");
    }

    public void SaveAndContinueButtonClicked()
    {
        // Results are stored at userProfileDir/Eye Sym Users/<user>.res, where the "results" key
        // holds the list of every saved result for that user.
        string path = Path.Combine(_userProfileDir, "Eye Sym Users/" + _selectedUser + ".res");

        ResultStruct resultStruct = new ResultStruct();
        // Type "2" tags this record as coming from this assessment.
        resultStruct.type = "2";
        resultStruct.dateTime = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        // The displayed text is what gets stored, so the record keeps the localized wording that
        // was in use at save time.
        resultStruct.result = ResultText.text;

        // Load, append, save: the existing list is rewritten with the new entry added at its end.
        List<ResultStruct> resultList = ES3.Load<List<ResultStruct>>("results", path);
        resultList.Add(resultStruct);
        ES3.Save("results", resultList, path);

        SceneManager.LoadScene("Main");
    }
}
