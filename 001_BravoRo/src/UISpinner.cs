/*
 * Cycles through entries, each a label with optional data, shown either as text in a label or by
 * activating one of several prefilled objects. Selecting or spinning updates the display, then
 * calls the OnChange hook and then the OnSpinChange delegate with the new index and its data.
 * Prefilled objects are registered in list order under their names, so their positions match the
 * index.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Linq;
using System.Collections.Generic;

public class UISpinner : MonoBehaviour
{
	public Action<int, object>		OnSpinChange		= null;
	public Text						labelText			= null;
	public List<GameObject>			preFilledObjects	= null;
	public GameObject				arrowLeft;
	public GameObject				arrowRight;
	
	private List<string>			textList			= new List<string>();
	private List<object>			objectList			= new List<object>();
	private int						index				= 0;

	public int numItems
	{
		get { return textList.Count; }
	}

	void Awake()
	{		
		foreach (var o in preFilledObjects)
		{
			AddData(o.name, o);
			o.SetActive(false);
		}
		
		// Selecting index 0 shows the first object and already fires the callbacks during Awake.
		if (preFilledObjects.Count > 0)
			SelectIndex(0);
	}

	public void AddData(string text, object data = null)
	{
		textList.Add(text);
		objectList.Add(data);
		
		// The arrows appear only once there is more than one entry to cycle through.
		if (arrowLeft != null)
			arrowLeft.SetActive(textList.Count > 1);
		
		if (arrowRight != null)
			arrowRight.SetActive(textList.Count > 1);
	}
	
	public void Clear()
	{
		textList.Clear();
		objectList.Clear();
	}

	public void SelectIndex(int index)
	{
		int prevIndex = this.index;
		this.index = index;
		Refresh(prevIndex);
		InvokeCallback();
	}

	public void SelectIndexByObjectName(string objName)
	{
		if (preFilledObjects.Count == 0)
			throw new Exception("Does not have any prefilled objects, can't use this select method!");

		GameObject go = preFilledObjects.Find(p => p.name == objName);

		if (go == null)
			throw new Exception("Failed to find object: " + objName);

		SelectIndex(preFilledObjects.IndexOf(go));
	}

	public void SpinLeft()
	{
		int prevIndex = index;
		index--;
		
		// Wraps around: with three entries, going left from 0 gives 2, and going right from 2
		// gives 0.
		if (index < 0)
			index = textList.Count - 1;
		
		Refresh(prevIndex);
		InvokeCallback();
	}
	
	public void SpinRight()
	{
		int prevIndex = index;
		index++;
		
		if (index >= textList.Count)
			index = 0;
		
		Refresh(prevIndex);
		InvokeCallback();
	}
	
	private void Refresh(int prevIndex)
	{
		if (preFilledObjects.Count > 0)
		{
			// The previous object is hidden before the new one is shown, so when both are the same
			// it stays visible.
			preFilledObjects[prevIndex].SetActive(false);
			preFilledObjects[index].SetActive(true);
		}
		else
			labelText.text = textList[index];
	}

	public void Refresh()
	{
		if (preFilledObjects.Count > 0)
		{
			preFilledObjects[index].SetActive(true);
		}
		else if (textList.Count > 0)
		{
			labelText.text = textList[index];
		}
	}

	protected virtual void OnChange(int index, object data)
	{
	}

	private void InvokeCallback()
	{
		// Guards against an index past the data list, since SelectIndex does not check its
		// argument.
		if (index >= objectList.Count)
		{
			Debug.LogError("Spinner index exceeds object list count!");
			return;
		}
		
		object data = objectList[index];

		OnChange(index, data);
		
		if (OnSpinChange != null)
			OnSpinChange(index, data);
	}
	
	/// <summary>
	/// Both getters return the spinner's own lists, so changes a caller makes change the spinner's
	/// entries.
	/// </summary>
	public List<string> GetTextList()
	{
		return textList;
	}
	
	public List<object> GetObjectList()
	{
		return objectList;
	}
}
