namespace Version
{
    /// <summary>
    /// Steps of the startup update. VersionManager sets them and VersionUpdateWnd copies them each frame.
    /// </summary>
    public enum VersionUpState
    {
        WAIT,
        DOWN_VER_FILE,
        DOWN_VER_FILE_FINSIH,
        DOWN_VER_FILE_ERR,
        DOWN_VER_FILE_RETRY,
        ENTER_GAME_STONE_UPDATE_GAME,
        GAME_SERVER_UPDATING,
        DOWN_FILES_XML,
        // The manager sets the second name, the window reads the first: one state.
        DOWN_FILES_XML_UPDATING = DOWN_FILES_XML,
        DOWN_FILES_XML_FINISH,
        DOWN_FILES_XML_RETRY,
        DOWN_FILES_XML_ERR = DOWN_FILES_XML_RETRY,
        RELEASE_RES,
        DOWN_BUNDLE_UPDATING,
        DOWN_BUNDLE_FINISH,
        DOWN_BUNDLE_RETRY,
        UNZIP_BUNDLE_FINISH,
        NO_WIFI,
        UPDATING,
        FINISN,
        FAILED_ON_SAVE,
        FAILED_ON_UNZIP,
        RESTART_DEL_OLD_FILE,
        RESTART_VERSIONUP_COMPLETE,
    }

    public enum VersionUpAlertType
    {
        NONE,
    }
}
