using UnityEngine;
using Tobii.Gaming;

/// <summary>
/// The balloon prefab's behaviour: rises every frame, pops when the gaze falls on it, and is
/// destroyed without a hit once it rises past the top of the screen.
/// </summary>
public class Balloon : MonoBehaviour
{
    public float RiseSpeed;

    private RectTransform _rectTransform;

    void Start()
    {
        _rectTransform = GetComponent<RectTransform>();
    }

    void Update()
    {
        transform.localPosition += new Vector3(0, RiseSpeed * Time.deltaTime, 0);

        GazePoint gazePoint = TobiiAPI.GetGazePoint();
        if (gazePoint.IsRecent() && _rectTransform.rect.Contains(_rectTransform.InverseTransformPoint(gazePoint.Screen)))
        {
            BalloonController.hits++;
            Destroy(gameObject);
        }
        else if (transform.position.y - _rectTransform.rect.height > Screen.height)
        {
            Destroy(gameObject);
        }
    }
}
