using UnityEngine;
using SmartLocalization;

public class UICameraZoomSelect : UISpinner
{
    /// <summary>
    /// Entry i shows the label of setting i+1, wrapping the last entry to setting 0; with three
    /// settings the order is 1, 2, 0.
    /// </summary>
    void Awake()
    {
        var zoomList = GameSettings.Current.cameraZoom;

        for (int i = 0; i < zoomList.Count; i++)
        {
            int nextIndex = i + 1 < zoomList.Count ? i + 1 : 0;

            var zoomSetting = zoomList[nextIndex];

            AddData(LanguageManager.Instance.GetTextValue(zoomSetting.key), null);
        }

        // The saved value is a setting index (GameSettings reads it so, falling back to setting 1);
        // its entry is one lower.
        int currentZoomIndex = PlayerPrefs.GetInt("camera_zoom_index", 1);
        SelectIndex((currentZoomIndex + zoomList.Count - 1) % zoomList.Count);
    }

    /// <summary>
    /// The camera re-reads zoom data right after the setting changes so the new zoom applies
    /// immediately.
    /// </summary>
    protected override void OnChange(int index, object data)
    {
        GameSettings.Current.SetSelectedCameraZoom((index + 1) % numItems);

        Camera.main.GetComponent<CameraFollowTarget>().RefreshZoomData();
    }
}
