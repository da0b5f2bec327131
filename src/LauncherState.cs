/// <summary>
/// GameLauncher's states in start-up order; Update compares with "&lt;", so the states before
/// ECfgFileParser must stay first.
/// </summary>
public enum LauncherState
{
    WaitInit,
    EIdle,
    EDownLoadObb,
    EDownLoadObbIng,
    ECfgFileParser,
    EWaitCfgParser,
    EWaitReviewCheck,
    ESdkInit,
    EWaitSdk,
    EObbFatch,
    EObbCheck,
    EObbLoad,
    ECheckVersion,
    EVersionUpdate,
    ELoadAssembly,
    EGameStart,
    EGameRunning,
    EGameVersionUpdateInternal,
}
