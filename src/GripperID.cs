/*
 * Numbers the two grippers from one, so no gripper uses zero.
 */
namespace nG90
{
    /// <summary>
    /// 夹爪是否有两个
    /// </summary>
    public enum GripperID
    {
        First = 1,
        Second = 2,
    }
}
