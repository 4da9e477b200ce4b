/*
 * Shows a localized loading hint in a label and swaps it every m_rotateTime seconds, drawing hint
 * numbers 1..m_numHints at random without repeats until the pool runs out and is refilled. The
 * pool of numbers not yet shown is saved to PlayerPrefs as a comma-separated list in OnDestroy and
 * read back in Awake, so the cycle carries on across sessions.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;

public class LoadingHint : MonoBehaviour
{
	public Text m_label;
	public string m_hintFormat = string.Empty;
	public float m_rotateTime = 5.0f;
	public int m_numHints;

	private List<int> m_availableHints = new List<int>();
	private bool m_isChanging = false;
	private float m_time;

	private void Awake()
	{
		if(PlayerPrefs.HasKey("hints_available"))
		{
			try {
				string[] hints = PlayerPrefs.GetString ("hints_available").Split (',');
				foreach(string hint in hints) {
					// A single entry that fails to parse throws, and the catch then empties the
					// whole pool, so ChangeHint refills it from scratch.
					m_availableHints.Add(Convert.ToInt32(hint));
				}
			} catch(Exception) {
				m_availableHints.Clear();
			}
		}
	}

	private void OnDestroy()
	{
		PlayerPrefs.SetString("hints_available", string.Join(",", m_availableHints.ChangeType<int, string>().ToArray()));
	}

	private void OnEnable()
	{
		ChangeHint();
		m_time = m_rotateTime;
	}

	private void Update()
	{
		// The countdown pauses while a change is in progress, so the next interval is measured
		// from the end of the half-second swap.
		if(m_time <= 0.0f)
		{
			StartCoroutine(ChangeHintRoutine());
			m_time = m_rotateTime;
		}
		else if(!m_isChanging)
			m_time -= Time.deltaTime;
	}

	private IEnumerator ChangeHintRoutine()
	{
		m_isChanging = true;
		yield return new WaitForSeconds(0.25f);
		ChangeHint();
		yield return new WaitForSeconds(0.25f);
		m_isChanging = false;
	}

	private void RefillHints()
	{
		for(int i = 1; i <= m_numHints; i++) {
			m_availableHints.Add(i);
		}
	}

	private void ChangeHint()
	{
		if(m_availableHints.Count == 0)
			RefillHints();

		int index = m_availableHints.RandomElement();

		m_availableHints.Remove(index);

		// The number fills the format to form a localization key: a format of "Tip{0}" with number
		// 3 gives the key "Tip3".
		string hint = m_numHints > 0 ? string.Format(m_hintFormat, index) : string.Empty;
		m_label.text = SmartLocalization.LanguageManager.Instance.GetTextValue(hint);
	}
}
