/*
 * Enum choosing where a bubble's leader sits, or that it has none.
 */
namespace BubbleTest
{
    public enum BubbleLeaderPosition
    {
        None,
        Left,
        Right
    }
}
