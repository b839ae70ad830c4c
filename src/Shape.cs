/// <summary>
/// Shapes a grid cell can show, each with its own sprite.
/// </summary>
public enum Shape
{
    Circle,
    Square,
    Triangle
}
