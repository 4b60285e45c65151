/*
 * Names the side a bubble's leader sits on: none, left or right.
 */
namespace BubbleTest
{
    public enum BubbleLeaderPosition
    {
        None = 0,
        Left = 1,
        Right = 2            
    }
}
