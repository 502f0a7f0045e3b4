/*
 * Builds a label's text from one or more base strings passed through T._ and writes it to the
 * TextMeshPro component on the same object. Callers chain a Start call, which replaces the pending
 * strings and the values, with Add calls that append more, and then call Translate, which commits
 * the pending strings and renders them. OnEnable renders again from the committed or serialized
 * strings, so a re-enabled label keeps its text.
 */
using System.Collections.Generic;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Translatable : MonoBehaviour
{
	[SerializeField]
	private string[] baseStrings;
	/// <summary>
	/// Shared by all base strings: every piece gets the whole list, and Translate never clears it.
	/// </summary>
	private List<object> values;
	/// <summary>
	/// Pending strings from the builder calls; Translate moves them into baseStrings and resets
	/// this field to null.
	/// </summary>
	private List<string> baseStringsTemp;

	public string[] BaseStrings { get => baseStrings; set => baseStrings = value; }
	public List<object> Values { get => values; set => values = value; }

	protected void OnEnable()
	{
		Translate();
	}

	public Translatable T_Start(string b)
	{
		return T_Start(b, new List<object>());
	}

	public Translatable T_Start(string b, object v)
	{
		return T_Start(b, new List<object>() { v });
	}

	public Translatable T_Start(string b, List<object> v)
	{
		baseStringsTemp = new List<string>() { b };
		// The caller's list is kept itself, not a copy, so later Add calls append to that same
		// list.
		values = v;
		return this;
	}

	public Translatable X_Start(string b)
	{
		return X_Start(b, new List<object>());
	}

	public Translatable X_Start(string b, object v)
	{
		return X_Start(b, new List<object>() { v });
	}

	public Translatable X_Start(string b, List<object> v)
	{
		baseStringsTemp = new List<string>() { b };
		values = v;
		return this;
	}

	public Translatable T_Add(string b)
	{
		if (baseStringsTemp == null)
			baseStringsTemp = new List<string>();
		baseStringsTemp.Add(b);
		return this;
	}

	public Translatable T_Add(string b, object v)
	{
		if (baseStringsTemp == null)
			baseStringsTemp = new List<string>();
		baseStringsTemp.Add(b);

		if (values == null)
			values = new List<object>();
		values.Add(v);
		return this;
	}

	public Translatable T_Add(string b, List<object> v)
	{
		if (baseStringsTemp == null)
			baseStringsTemp = new List<string>();
		baseStringsTemp.Add(b);

		if (values == null)
			values = new List<object>();
		values.AddRange(v);
		return this;
	}

	public Translatable X_Add(string b)
	{
		if (baseStringsTemp == null)
			baseStringsTemp = new List<string>();
		baseStringsTemp.Add(b);
		return this;
	}

	public Translatable X_Add(string b, object v)
	{
		if (baseStringsTemp == null)
			baseStringsTemp = new List<string>();
		baseStringsTemp.Add(b);

		if (values == null)
			values = new List<object>();
		values.Add(v);
		return this;
	}

	public Translatable X_Add(string b, List<object> v)
	{
		if (baseStringsTemp == null)
			baseStringsTemp = new List<string>();
		baseStringsTemp.Add(b);

		if (values == null)
			values = new List<object>();
		values.AddRange(v);
		return this;
	}

	public void Translate()
	{
		// When nothing is pending, the previous or serialized baseStrings are rendered again,
		// which is what OnEnable relies on.
		if (baseStringsTemp != null)
			baseStrings = baseStringsTemp.ToArray();

		baseStringsTemp = null;

		if (baseStrings == null || baseStrings.Length < 1)
			return;

		string s = "";
		foreach (string baseString in baseStrings)
		{
			// literal \n in baseString become line breaks
			// also, applying quotation marks produce a \" that must be changed back to "
			string b = baseString.Replace("\\n", "\n").Replace("\\\"", "\"");
			// The results of T._ for each piece are joined with no separator between them.
			s += T._(b, values == null ? new object[] { } : values.ToArray());
		}

		// try to charge UI text
		TextMeshProUGUI text = GetComponent<TextMeshProUGUI>();
		// A UI text component takes precedence; if neither component is present, the text is built
		// but not shown.
		if (text == null)
		{
			// else charge world-space text
			TextMeshPro worldText = GetComponent<TextMeshPro>();
			if (worldText != null)
				worldText.text = s.Replace("\\n", "<br>");
		}
		else
		{
			text.text = s.Replace("\\n", "<br>");
		}
	}
}
