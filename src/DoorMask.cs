/// <summary>
/// The sides of a room that have a door; a room's layout combines them.
/// </summary>
[System.Flags]
public enum DoorMask
{
    None = 0,
    Top = 1,
    Right = 2,
    Bottom = 4,
    Left = 8
}
