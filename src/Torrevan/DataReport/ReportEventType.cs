/*
 * Report event ids, numbered from zero in declaration order; inserting an entry shifts every later
 * value, which matters wherever the numbers are stored or sent.
 */
namespace Torrevan.DataReport
{
    public enum ReportEventType
    {
        LaunchStart,
        LaunchFinish,
        LogoUI,
        ClearOldVersionRes,
        LoadMustRes,
        LoginUI,
        CheckMaintain,
        CheckReview,
        CheckNoramlUpdate,
        AuthStart,
        AuthSuccess,
        GetFrontUrl,
        CheckGrayUpdate,
        LoadConfigRes,
        LoadAudioRes,
        FrontLoginStart,
        FrontLoginSuccess,
        Index,
        FirstCombatLoadStart,
        FirstCombatLoadFinish,
        FirstCombatStart,
    }
}
