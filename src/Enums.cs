/*
 * Declares the library's enumerations. Each is numbered implicitly from 0 in the order written, so
 * its default value is its first member, and inserting or moving a member renumbers the members
 * after it.
 */
namespace MissionLib
{
    /// <summary>
    /// Clockwise, so the difference of two values counts quarter turns.
    /// </summary>
    public enum Direction
    {
        /// <summary>
        /// With this order, Left minus Up is 3, which is three quarter turns clockwise, or one
        /// anticlockwise.
        /// </summary>
        Up,
        Right,
        Down,
        Left
    }

    public enum MoveKey
    {
        /// <summary>
        /// None takes 0, so the default is no key, and each arrow sits one above the Direction of
        /// the same name. Form treats None as no arrow, Left and Up as -1 and Right and Down as +1.
        /// </summary>
        None,
        Up,
        Right,
        Down,
        Left
    }

    public enum MoveType
    {
        None,
        Move,
        Fall,
        Slide,
        Shift
    }

    public enum GameType
    {
        MainMenu,
        LevelsMenu,
        MainGame,
        SettimgsGame,
        Credits,
        Items,
        Synchronize,
        Scores,
        Controls,
        Exit
    }

    /// <summary>
    /// Same names as MonoGame's GestureType, which the host parses by name.
    /// </summary>
    public enum GestType
    {
        /// <summary>
        /// Form acts only on Tap and skips every other gesture.
        /// </summary>
        None,
        Tap,
        DoubleTap,
        Hold,
        HorizontalDrag,
        VerticalDrag,
        FreeDrag,
        DragComplete,
        Flick,
        Pinch,
        PinchComplete
    }

    public enum SoundAction
    {
        Stay,
        Action,
        Touch,
        Enter,
        Shift,
        Open,
        Close,
        Impact,
        Growth,
        Destroy,
        Created
    }

    public enum TextPos
    {
        Center,
        Top,
        Bottom,
        Up,
        Down,
        ItemsMenu
    }

    public enum TextEnd
    {
        Key,
        Click,
        Out
    }

    public enum FromResutl
    {
        None,
        Continue,
        Restart,
        Save,
        Load,
        Exit
    }

    public enum SubmitState
    {
        None,
        NickEntering,
        NickCancelled,
        SendingData,
        SendingOk,
        SendingError
    }

    public enum SyncState
    {
        None,
        CodeEntering,
        CodeCancelled,
        DownloadingData,
        DownloadingError,
        PasswordEntering,
        PasswordWrong,
        PasswordCancelled,
        PasswordOk,
        NoData
    }

    public enum DataTexture
    {
        TableBig,
        FormBorder,
        ButtonBorder,
        MenuPauseButtonBorder,
        BackButton,
        ItemsMenuBackground,
        JoystickBack,
        JoystickCenter,
        LevelTile,
        StarToTile,
        Star,
        StartButton,
        SubmitButton,
        ScoreButton,
        Store,
        SocialYt,
        SocialFb,
        SocialTw,
        SocialWeb,
        Trackbar,
        Checkbox,
        CheckboxArrow
    }

    public enum FontType
    {
        GUI,
        MainMenu,
        LevelsMenu,
        Text,
        LevelText,
        Pause,
        Score,
        MissionResult,
        ItemsMenu,
        MenuButtons,
        PowerInfo
    }

    /// <summary>
    /// Loader loops from Armor to Background, so these two stay first and last.
    /// </summary>
    public enum SpecialItem
    {
        /// <summary>
        /// A new special item goes between Armor and Background so that the loader's loop reaches
        /// it.
        /// </summary>
        Armor,
        Player,
        Explosion,
        Bomb,
        Stone,
        Background
    }
}
