/// <summary>
/// This enum describe FBX node type, numbered as the node attribute types the platform plugin returns.
/// </summary>
public enum FBXNodeType
{
    Unknown = 0,
    Null    = 1,
    Mesh    = 4
}
