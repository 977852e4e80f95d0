/// <summary>
/// Names a VR hand; Left (0) and Right (1) double as per-hand array indexes.
/// </summary>
public enum HandType
{
    Left = 0,
    Right = 1,
    UNDEFINED = -1
}
