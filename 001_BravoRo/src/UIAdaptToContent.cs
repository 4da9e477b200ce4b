/*
 * Resizes its own RectTransform to fit a target, using the preferred size of a Text on the target
 * when there is one and otherwise the target's rect, plus padding and an optional minimum. The
 * size is measured on enable and every LateUpdate, and applied only when it changes;
 * ExecuteInEditMode makes this run in the editor too.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class UIAdaptToContent : MonoBehaviourCached {
	public RectTransform	target;
	public Vector2			padding							= new Vector2(64.0f, 4.0f);
	public Vector2			minSize							= new Vector2(-1.0f, -1.0f);
	
	private Text			textElement						= null;
	private Vector2			lastKnownSize					= Vector2.zero;
	
	void OnEnable() {
		if (target != null)
			textElement = target.GetComponent<Text>();
		
		CheckForChange(true);
	}
	
	void LateUpdate() {
		CheckForChange(false);
	}

	void CheckForChange(bool force) {
		if (textElement != null) {
			if (force || textElement.preferredWidth != lastKnownSize.x || textElement.preferredHeight != lastKnownSize.y) {
				lastKnownSize.x = textElement.preferredWidth;
				lastKnownSize.y = textElement.preferredHeight;

				RefreshSize();
			}
		}
		else if (target != null) {
			if (force || target.rect.width != lastKnownSize.x || target.rect.height != lastKnownSize.y) {
				lastKnownSize.x = target.rect.width;
				lastKnownSize.y = target.rect.height;

				RefreshSize();
			}
		}
	}
	
	private void RefreshSize() {
		const RectTransform.Axis x = RectTransform.Axis.Horizontal;
		const RectTransform.Axis y = RectTransform.Axis.Vertical;
		
		// Padding counts twice, once per side, and a minimum of -1 or below is ignored: text 100
		// wide with padding 64 gives 228, which becomes 300 if minSize.x is 300.
		float w = minSize.x > -1.0f ? Mathf.Max(minSize.x, lastKnownSize.x + (padding.x * 2.0f)) : lastKnownSize.x + (padding.x * 2.0f);
		float h = minSize.y > -1.0f ? Mathf.Max(minSize.y, lastKnownSize.y + (padding.y * 2.0f)) : lastKnownSize.y + (padding.y * 2.0f);

		rectTransform.SetSizeWithCurrentAnchors(x, w);
		rectTransform.SetSizeWithCurrentAnchors(y, h);
	}
}
