/// <summary>
/// One saved assessment result in a user's history.
/// </summary>
[System.Serializable]
public struct ResultStruct
{
    public string type;
    public string dateTime;
    public string result;
}
