/*
 * Base for menu screens that show and hide their own game object and move to linked next or
 * previous menus, running the PreShowNextMenu hook before handing each switch to
 * MenuMaster.DoMenuTransition. Moving forward records the origin as the target's previous menu
 * only when the target has none.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIBaseMenu : MonoBehaviourCached
{
    public bool isPersistent;
    public Text header;
    public UIBaseMenu prevMenu;
    public UIBaseMenu nextMenu;

    UIBaseMenu lastPrevMenu;

    public bool useTransition = true;

    public void ShowMenu()
    {
        gameObjectCached.SetActive(true);
    }

    public void HideMenu()
    {
        gameObjectCached.SetActive(false);
    }

    public virtual void ShowNextMenu()
    {
        if (nextMenu == null)
            throw new UnityException("No next menu from: " + gameObjectCached.name);
        ShowMenu(nextMenu, true);
    }

    public virtual void ShowPrevMenu()
    {
        if (prevMenu == null)
            throw new UnityException("No prev menu from: " + gameObjectCached.name);
        ShowMenu(prevMenu);
        UpdatPrevMenu(lastPrevMenu);
    }

    /// <summary>
    /// Stores the replaced back link in lastPrevMenu, so a later ShowPrevMenu call can restore it
    /// by passing lastPrevMenu back in.
    /// </summary>
    void UpdatPrevMenu(UIBaseMenu menu)
    {
        lastPrevMenu = prevMenu;
        prevMenu = menu;
    }

    public void ShowMenu(UIBaseMenu menu, bool updatePrevMenu = false)
    {
        if (menu == null)
            throw new UnityException("Can't go to NULL menu from: " + gameObjectCached.name);

        PreShowNextMenu();
        MenuMaster.DoMenuTransition(this, menu);

        // Only an unset prevMenu is filled, so a back link that is already assigned is kept.
        if (updatePrevMenu && menu.prevMenu == null)
        {
            menu.UpdatPrevMenu(this);
        }
    }

    protected void SetHeader(string text)
    {
        header.text = text;
    }

    protected virtual void PreShowNextMenu() { }
}
