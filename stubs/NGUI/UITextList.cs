// Stand-in for NGUI's UITextList: keeps the last paragraphs added and shows them, one a line, on its label.
using System.Collections.Generic;
using UnityEngine;

public class UITextList : MonoBehaviour
{
	const int ParagraphHistory = 100;

	public UILabel textLabel;

	readonly List<string> mParagraphs = new List<string>();

	public void Add(string text)
	{
		mParagraphs.Add(text);
		if (mParagraphs.Count > ParagraphHistory) mParagraphs.RemoveAt(0);
		Show();
	}

	public void Clear()
	{
		mParagraphs.Clear();
		Show();
	}

	void Show()
	{
		if (textLabel != null) textLabel.text = string.Join("\n", mParagraphs);
	}
}
