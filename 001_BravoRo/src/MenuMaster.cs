/// <summary>
/// The menu flow of the menu scene. When a match ends, returnFromGameMenu tells it which menu to
/// open on the way back (the main menu by default).
/// </summary>
public partial class MenuMaster
{
    public enum EReturnMenu
    {
        MainMenu,
        Career,
        Multiplayer
    }

    public static EReturnMenu returnFromGameMenu = EReturnMenu.MainMenu;
}
