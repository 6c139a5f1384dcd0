namespace nG90
{
    /// <summary>
    /// 通道类型
    /// </summary>
    public enum Channel
    {
        /// <summary>
        /// 无效通道
        /// </summary>
        None = 0,

        /// <summary>
        /// 网络通道
        /// </summary>
        TCP = 1,

        /// <summary>
        /// 串口通道
        /// </summary>
        RS485 = 2,
    }
}
