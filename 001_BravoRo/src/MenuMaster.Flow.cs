using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The menu changes of the menu scene. A menu is faded out and the next one faded in through their
/// CanvasGroup; a persistent menu (the splash, which fades itself out) stays shown when left.
/// </summary>
public partial class MenuMaster : MonoBehaviour
{
    private const float c_fadeTime = 0.25f;

    private static MenuMaster s_instance = null;
    private static Dictionary<UIBaseMenu, GoTween> s_fades = new Dictionary<UIBaseMenu, GoTween>();

    public UIBaseMenu loadingMenu;
    public UIBaseMenu mainMenu;
    public UIBaseMenu careerMenu;
    public UIBaseMenu multiplayerMenu;

    /// <summary>
    /// After a match the splash leads to the menu the match was started from; the choice is used
    /// once.
    /// </summary>
    private void Awake()
    {
        s_instance = this;
        s_fades.Clear();

        if (returnFromGameMenu == EReturnMenu.Career)
            loadingMenu.nextMenu = careerMenu;
        else if (returnFromGameMenu == EReturnMenu.Multiplayer)
            loadingMenu.nextMenu = multiplayerMenu;

        returnFromGameMenu = EReturnMenu.MainMenu;
    }

    private void OnDestroy()
    {
        if (s_instance == this)
            s_instance = null;
    }

    public static void DoMenuTransition(UIBaseMenu from, UIBaseMenu to)
    {
        if (!from.isPersistent)
            Fade(from, false);

        Fade(to, true);
    }

    public static void GotoMainMenu(UIBaseMenu from)
    {
        if (s_instance == null)
            throw new UnityException("No MenuMaster instance!");

        DoMenuTransition(from, s_instance.mainMenu);
    }

    /// <summary>
    /// A fade still running on the menu is dropped, so a menu left and shown again at once stays
    /// shown.
    /// </summary>
    private static void Fade(UIBaseMenu menu, bool fadeIn)
    {
        GoTween running;
        if (s_fades.TryGetValue(menu, out running))
        {
            Go.removeTween(running);
            s_fades.Remove(menu);
        }

        CanvasGroup group = menu.GetComponent<CanvasGroup>();
        if (!menu.useTransition || group == null)
        {
            if (fadeIn)
                menu.ShowMenu();
            else
                menu.HideMenu();
            return;
        }

        if (fadeIn)
        {
            group.alpha = 0.0f;
            menu.ShowMenu();
        }

        s_fades[menu] = Go.to(group, c_fadeTime, new GoTweenConfig()
            .floatProp("alpha", fadeIn ? 1.0f : 0.0f)
            .setEaseType(GoEaseType.SineOut)
            .setUpdateType(GoUpdateType.TimeScaleIndependentUpdate)
            .onComplete(delegate(AbstractGoTween t)
            {
                s_fades.Remove(menu);
                if (!fadeIn)
                {
                    menu.HideMenu();
                    group.alpha = 1.0f;
                }
            }));
    }
}
