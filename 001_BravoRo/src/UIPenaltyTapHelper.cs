/*
 * Static switch between left and right side content on the last instance to awaken. Show enables
 * one side and disables the other, and Hide disables both. Both throw if no instance has awakened.
 */
using UnityEngine;
using System;

public class UIPenaltyTapHelper : MonoBehaviour
{
    public GameObject leftSideContent;
    public GameObject rightSideContent;

    private static UIPenaltyTapHelper instance = null;

    private void Awake()
    {
        instance = this;
    }

    private static void Validate()
    {
        if (instance == null)
        {
            throw new Exception("No UIPenaltyTapHelper instance");
        }
    }

    public static void Show(bool leftSide)
    {
        Validate();
        instance.leftSideContent.SetActive(leftSide);
        instance.rightSideContent.SetActive(!leftSide);
    }

    public static void Hide()
    {
        Validate();
        instance.leftSideContent.SetActive(false);
        instance.rightSideContent.SetActive(false);
    }
}
