/*
 * Defines the two segment assembly modes, each with Description display text.
 */
namespace Talrodex.Core
{
    /// <summary>
    /// 管片拼装方式
    /// </summary>
    public enum AssemblyMode
    {
        [System.ComponentModel.Description("单圆通缝")]
        Straight = 0,

        [System.ComponentModel.Description("单圆错缝")]
        Break = 1,
    }
}
