/*
 * Places a player indicator above a player, or at a fixed position, and keeps it there. It shows
 * either the player's number with injury and card marks, or a single icon that can blink. Show and
 * ShowIcon set the player, state and offset, then call Update at once. Update then repositions the
 * indicator every frame. Hide stops any blinking routine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PlayerIndicatorGroup : MonoBehaviourCached {

	[System.Serializable]
	public class IconMapping : DataMapping<EIconType, Sprite>
	{
	}
	public enum EIconType
	{
		Runner,		
		Injury,
		YellowCard,
		RedCard,
		Offside,
		Pass,
		PassGround,
	}
	public enum EState
	{
		Normal,
		Icon,
	}


	public float playerHeight;
	public RectTransform gridGroup;
	public Text labelNumber;
	public GameObject injuredIcon;
	public GameObject cardIcon;
	public Image imageIcon;
	
	public List<IconMapping> iconMapping;

	EState state = EState.Normal;
	Vector3 offset = Vector3.zero;
	Vector3? overridePosition = null;
	Color color = Color.white;

	public Player player
	{
		get; private set;
	}
  
    public void Show(Player player)
    {
        // Calling Show again for the same player in Normal state returns early, so the labels are
        // not rebuilt each call.
        if(this.player == player && state == EState.Normal)
        {
            return;
        }

		this.player = player;
		state = EState.Normal;

		labelNumber.text = player.PlayerNr.ToString();
		injuredIcon.SetActive(player.IsInjured);
        cardIcon.SetActive(player.DynamicInfo.CardYellowCount > 0);
        
        gridGroup.gameObject.SetActive(true);
		imageIcon.gameObject.SetActive(false);

		// This offsets x only; with playerHeight 2 and a player at (5,0,3), the indicator sits at
		// (3,0,3).
		offset = new Vector3(-playerHeight, 0.0f);
		Update();
    }

	public void ShowIcon(Player player, EIconType type, float alpha=1.0f, float flashTime=-1, Vector3? overridePosition =null, System.Action<Player> onDone = null)
	{
		this.player = player;
		state = EState.Icon;

		this.overridePosition = overridePosition;

		gridGroup.gameObject.SetActive(false);
		imageIcon.gameObject.SetActive(true);	

		// Each requested type needs an entry in iconMapping, because the found entry's data is
		// used directly.
		imageIcon.sprite = iconMapping.Find((m) => { return m.key == type; }).data;
		color.a = alpha;
		imageIcon.color = color;
		if (flashTime > 0)
		{
			StartCoroutine(FlashRoutine(flashTime, onDone));
		}

		offset = new Vector3(-playerHeight, 0.0f);
		Update();
	}
    
	IEnumerator FlashRoutine(float time, System.Action<Player> onDone)
	{
		imageIcon.enabled = true;

		// The loop keeps going until time has run out and the icon is visible again, so it always
		// ends visible. Example: with time 0.25 the icon hides at 0.5s (time -0.25), then shows at
		// 1.0s and the loop exits.
		while(time > 0 || !imageIcon.enabled)
		{			
			yield return new WaitForSeconds(0.5f);
			imageIcon.enabled = !imageIcon.enabled;
			time -= 0.5f;
		}

		if (onDone != null && player != null)
		{
			onDone(player);
		}
	}

    public void Hide()
    {
		player = null;
        
        gridGroup.gameObject.SetActive(false);
		imageIcon.gameObject.SetActive(false);

		// Stopping the coroutines here means a running flash never calls its onDone.
		StopAllCoroutines();
    }

    void Update()
    {
		if (player == null && overridePosition == null) return;

		// An override position takes precedence over the player position plus offset.
		rectTransform.position = overridePosition != null ? overridePosition.Value : player.transform.position + offset;
    }
}
