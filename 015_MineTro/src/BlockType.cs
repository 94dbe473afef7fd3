internal enum BlockType : byte
{
    Stored = 0,
    Fixed = 1,
    Dynamic = 2,
    Left, Right, Middle, Root
}
