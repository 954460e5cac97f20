/*
 * Holds fixed string keys, one per screen, so code that registers or asks for a view shares one
 * spelling instead of repeating literals.
 */
namespace Infrastructure;

public static class ViewNames
{
    public const string HID_MAIN_VIEW = "HidMainView";
    public const string SCRIPT_EDITOR_VIEW = "ScriptEditorView";
    public const string MAIN_MENU_VIEW = "MenuView";
    public const string STATUSBAR_VIEW = "StatusBarView";
    public const string DATABASE_VIEW = "DatabaseView";
    public const string ROTATION_VIEW = "RotationView";
    public const string TEMPERATURE_VIEW = "TemperatureView";
    public const string FLASH_VIEW = "FlashView";
    public const string TEMPERATURE_OFFSET_VIEW = "TemperatureOffsetView";


    /// <summary>
    /// A second set of screen keys; each value stays distinct from those above so no two names
    /// point at one screen.
    /// </summary>
    public const string USER_MAIN_VIEW = "MainView";
    public const string USER_TOP_MENU = "TopMenuView";
    public const string USER_BOTTOM_STATUSBAR = "BottomStatusBarView";
}
