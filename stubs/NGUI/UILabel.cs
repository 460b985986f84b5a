// Stand-in for NGUI's UILabel: holds its text; its printed size is estimated from the text; draws nothing.
using UnityEngine;

public class UILabel : UIWidget
{
	// Estimate: each character is half the font size wide, each line one font size high.
	const int FontSize = 16;

	string mText = "";

	public string text { get { return mText; } set { mText = value ?? ""; } }

	public Vector2 printedSize
	{
		get
		{
			if (mText.Length == 0) return Vector2.zero;
			string[] lines = mText.Split('\n');
			int longest = 0;
			foreach (string line in lines) longest = Mathf.Max(longest, line.Length);
			return new Vector2(longest * FontSize * 0.5f, lines.Length * FontSize);
		}
	}

	// The label sizes itself to its text.
	public override Vector2 localSize { get { return printedSize; } }
}
