/*
 * Outcomes of an update check, with explicit values: no update, forced update, or skippable
 * update.
 */
namespace Fenleno.ResManagement
{
    public enum CheckUpdateState
    {
        NoUpdate        = 0,   //  无更新
        ForceUpdate     = 1,   //  强制更新
        SkipableUpdate  = 2    //  有可跳过的更新
    }
}
