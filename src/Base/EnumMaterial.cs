/*
 * Declares the shared numeric vocabulary of RENVEBEX.Base: window message numbers, page and media
 * status codes, and the button, icon, progress, display and toggle choices. Several of these
 * values are exchanged as raw integers, such as window message numbers and the status nibble
 * packed by ContensMediaData. Changing a member's number therefore changes its meaning, even if
 * its name stays the same.
 */
namespace RENVEBEX.Base
{
    public enum AppWindowMssageType
    {
        /// <summary>
        /// The first three members carry the standard Win32 numbers for WM_DISPLAYCHANGE (0x7E),
        /// WM_SETTINGCHANGE (0x1A) and WM_SYSCOMMAND (0x112), so they match system messages rather
        /// than app-defined ones.
        /// </summary>
        WM_DISPLAYCHANGE = 126,
        WM_SETTINGCHANGE = 26,
        WM_SYSCOMMAND = 274,
        /// <summary>
        /// 32768 is 0x8000, the Win32 WM_APP base. None takes that base, and each custom message
        /// below counts up from it by one, so WM_SENDONTIMER is WM_APP + 22.
        /// </summary>
        None = 32768,
        WM_NOTIFY_UPDATE_DISC_INFO = 32769,
        WM_QUARY_DRIVE_EJECT = 32770,
        WM_FILE_PROGRESS = 32771,
        WM_AUTO_MESSAGE = 32772,
        WM_ERROR_AND_EXIT_OK_ICONWARNING = 32773,
        WM_ERROR_AND_EXIT_OK_ICONINFO = 32774,
        WM_ERROR_AND_EXIT_OK_ICONERROR = 32775,
        WM_MSG_OK_ICONWARNING = 32776,
        WM_MSG_OK_ICONINFO = 32777,
        WM_MSG_QUERY_YESNO_ICONQUESTION = 32778,
        WM_MSG_QUERY_OKCANCEL_ICONWARNING = 32779,
        WM_MSG_OKCANCEL_ICONINFO = 32780,
        WM_MSG_WITH_COMBOBOX = 32781,

        WM_SET_PROCESSBAR = 32782,
        WM_SET_PROCESSBAR_MAX = 32783,
        WM_CREATION_FINISH = 32784,
        WM_CREATION_STATUS_UPDATED = 32785,
        WM_MSG_SHOW_PROGRESSBAR = 32786,
        WM_MSG_PROGRESSBAR_UPDATE = 32787,
        WM_MSG_PROGRESSBAR_CLOSE = 32788,
        WM_UPDATE_WINDOW_POS = 32789,
        WM_SENDONTIMER = 32790
    }

    public enum EnumStatus
    {
        /// <summary>
        /// Members take default numbers from 0 in declaration order, so reordering them changes
        /// their stored values.
        /// </summary>
        Page_Status_NotCreated,
        Page_Status_Created,
        Page_Status_Creating,
        Page_Status_Verifying,
        Page_Status_Error
    }

    public enum EnumTrueFalse
    {
        Enum_False,
        Enum_True
    }

    public enum EnumProgressType
    {
        EveryProgress = 1,
        TotalProgress = 2,
        /// <summary>
        /// 3 equals EveryProgress | TotalProgress numerically.
        /// </summary>
        AllProgress = 3
    }

    public enum EnumButtonType
    { 
        Common_Cancel = 0,
        Common_Ok = 1,
        Common_No = 2,
        Common_Yes = 3
    }

    public enum EnumMessageIconType
    { 
        QuestImageTemplate = 0,
        WarningImageTemplate = 1,
        ErrorImageTemplate = 2,
        InformationImageTemplate = 3
    }

    public enum EnumDisplay
    {
        Enum_Check,
        Enum_NotCHeck,
        Enum_Hidden
    }

    public enum EnumEnableDisable
    {
        Enum_Disable,
        Enum_Enable
    }

    public enum UICommandIndex
    {
        Cancel = 0
    }

    /// <summary>
    /// The 4-bit status field of ContensMediaData.
    /// </summary>
    public enum EnumMediaStatus
    {
        /// <summary>
        /// Values 0 to 4 fit in 4 bits. A value above 15 would spill into the selection nibble when
        /// GetValue packs it.
        /// </summary>
        MediaStatus_None = 0,
        MediaStatus_Not_Selected = 1,
        MediaStatus_Creatting = 2,
        MadiaStatus_Verifying = 3,
        MediaStatus_Error = 4
    }

    public enum EnumSystem
    {
        /// <summary>
        /// Posted by the creation timer; the main window answers it as
        /// AppWindowMssageType.WM_SENDONTIMER, so both keep one number.
        /// </summary>
        WM_POSTCURRRENTDATA = (int)AppWindowMssageType.WM_SENDONTIMER
    }
}
