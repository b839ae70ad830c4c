/// <summary>
/// Red codes are shown in the player's red colour (left eye), green codes in the green colour
/// (right eye).
/// </summary>
public enum ColorCode
{
    Red_Easy,
    Red_Medium,
    Red_Difficult,
    Green_Easy,
    Green_Medium,
    Green_Difficult
}
