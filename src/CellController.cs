using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The grid cell prefab's behaviour: shows its shape in the colour of its code, and reports a click
/// to the scene's Assessment2Controller. A found cell stops being interactable, so it counts once.
/// </summary>
public class CellController : MonoBehaviour
{
    public Sprite CircleSprite, SquareSprite, TriangleSprite;

    private Shape _cellShape;
    private ColorCode _cellColor;

    void Start()
    {
        GetComponent<Button>().onClick.AddListener(CellClicked);
    }

    public void SetCellShape(Shape cellShape)
    {
        _cellShape = cellShape;
        switch (cellShape)
        {
            case Shape.Circle:
                GetComponent<Image>().sprite = CircleSprite;
                break;
            case Shape.Square:
                GetComponent<Image>().sprite = SquareSprite;
                break;
            case Shape.Triangle:
                GetComponent<Image>().sprite = TriangleSprite;
                break;
        }
    }

    /// <summary>
    /// Colours are stored as hex without "#". Easy is opaque; each harder code is fainter.
    /// </summary>
    public void SetCellColor(ColorCode cellColor)
    {
        _cellColor = cellColor;
        Color color;
        string colorKey = cellColor <= ColorCode.Red_Difficult ? "redColor" : "greenColor";
        ColorUtility.TryParseHtmlString("#" + PlayerPrefs.GetString(colorKey), out color);
        color.a *= 1f - (int)cellColor % 3 * 0.35f;
        GetComponent<Image>().color = color;
    }

    public void CellClicked()
    {
        if (FindObjectOfType<Assessment2Controller>().CellIsClicked(_cellShape, _cellColor))
        {
            GetComponent<Button>().interactable = false;
        }
    }
}
