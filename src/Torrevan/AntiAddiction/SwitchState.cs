/*
 * Three-way switch setting; Auto is zero, so the default value is automatic.
 */
namespace Torrevan.AntiAddiction
{
    /// <summary>
    /// 平台登陆开关状态，默认供外 
    /// </summary>
    public enum SwitchState
    {
        Auto = 0,
        On,
        Off
    }
}
