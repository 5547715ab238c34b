/*
 * Removes entries whose text already reads as Korean from a key-to-text map, using DeepLTranslate
 * language detection. FilterKoreanText copies the keys into KeyArray and starts workers. Each
 * worker claims the next index from the shared static counter under lockObject, detects its text
 * and records the verdict in IsKorean. CurrentCheck counts live workers. After all workers finish,
 * every key marked true is removed.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace ArteryGearTranslator;

class MassFilterKorean
{
	static int Total = 0;
	static int CurrentCheck = 0;
	static int CurrentIndex = 0;

	static object lockObject = new object();
	Dictionary<string, bool> IsKorean = new Dictionary<string, bool>();
	string[] KeyArray = Array.Empty<string>();

	public void FilterKoreanTextTask(object? param)
	{
		int Index = 0;
		lock (lockObject)
		{
			// Claiming and advancing under the lock gives each index to exactly one worker. The
			// clamp holds CurrentIndex at Total once every key is taken.
			Index = CurrentIndex++;
			CurrentIndex = CurrentIndex < Total ? CurrentIndex : Total;
		}
		var KeyText = param as Dictionary<string, string>;
		while (Index < Total)
		{
			string key = KeyArray[Index];
			if (KeyText.TryGetValue(key, out string? text))
			{
				bool IsKor = false;
				if (text.Length > 0)
				{
					FilterKoreanSingleTask(text, ref IsKor);
				}
				lock (lockObject)
				{
					IsKorean.Add(key, IsKor);
				}
			}

			lock (lockObject)
			{
				Index = CurrentIndex++;
				CurrentIndex = CurrentIndex < Total ? CurrentIndex : Total;
			}
		}

		lock (lockObject)
		{
			CurrentCheck--;
		}
	}

	// Checks whether Key-value pair's string is already translated to korean.
	// Checks by requesting language detection from the translation API.
	// This process is multithreaded.
	public void FilterKoreanText(ref Dictionary<string, string> KeyTextData)
	{
		// put keys into array
		foreach (var It in KeyTextData)
		{
			Utils.AddElement<string>(ref KeyArray, It.Key);
		}

		Total = KeyTextData.Count;
		CurrentCheck = 0;
		CurrentIndex = 0;
		Thread[] Threads = Array.Empty<Thread>();
		while (CurrentIndex < Total)
		{
			// Waiting while more than 24 are counted, before incrementing, caps live workers at
			// 25.
			while (CurrentCheck > 24)
			{
				Thread.Sleep(50);
				Console.Write("\r[ Filtering : " + CurrentIndex.ToString() + " / " + Total.ToString() + " Threads : " + CurrentCheck.ToString() + " ]");
			}
			lock (lockObject)
			{
				CurrentCheck++;
			}
			var NewThread = new Thread(FilterKoreanTextTask);
			NewThread.Start(KeyTextData);
			Utils.AddElement<Thread>(ref Threads, NewThread);
			Console.Write("\r[ Filtering : " + CurrentIndex.ToString() + " / " + Total.ToString() + " Threads : " + CurrentCheck.ToString() + " ]");
		}
		while (CurrentCheck > 0)
		{
			Thread.Sleep(50);
			Console.Write("\r[ Filtering : " + CurrentIndex.ToString() + " / " + Total.ToString() + " Threads : " + CurrentCheck.ToString() + " ]");
		}
		foreach (var It in Threads)
		{
			It.Join();
		}

		foreach (var It in IsKorean)
		{
			if (It.Value == true)
			{
				if (KeyTextData.ContainsKey(It.Key))
				{
					KeyTextData.Remove(It.Key);
				}
			}
		}
	}
	/// <summary>
	/// Splits the text into segments and detects only segments with non-ASCII characters, stopping
	/// at the first one detected as "ko". Otherwise IsKorean ends with the verdict of the last
	/// detected segment.
	/// </summary>
	void FilterKoreanSingleTask(string Text, ref bool IsKorean)
	{
		// http API request seperated by '\n' or '\\n'
		int LengthCounter = 0;
		while (LengthCounter < Text.Length)
		{
			bool NeedTranslate = true;
			System.Text.StringBuilder Sb = new System.Text.StringBuilder();
			bool Escape = false;
			for (; LengthCounter < Text.Length; LengthCounter++)
			{
				if (Text[LengthCounter] == '\n')
				{
					// A line break that comes first forms its own skipped segment. Otherwise the
					// loop stops so the break starts the next segment. The manual advance is
					// needed because break skips the loop increment.
					if (Sb.Length == 0)
					{
						Sb.Append(Text[LengthCounter]);
						NeedTranslate = false;
						LengthCounter += 1;
					}
					break;
				}
				else if (Text[LengthCounter] == '\\' && LengthCounter < Text.Length - 1 && Text[LengthCounter + 1] == 'n')
				{
					if (Sb.Length == 0)
					{
						Sb.Append(Text[LengthCounter]);
						Sb.Append(Text[LengthCounter + 1]);
						NeedTranslate = false;
						LengthCounter += 2;
					}
					break;
				}
				else if (!Escape)
				{
					// Percent, ampersand, and a '#' not followed by '<' are swapped for full-width
					// forms before the text is put into the detection request.
					if (Text[LengthCounter] == '%')
					{
						Sb.Append('％');
						continue;
					}
					else if (Text[LengthCounter] == '&')
					{
						Sb.Append('＆');
						continue;
					}
					else if (Text[LengthCounter] == '#' && (LengthCounter >= Text.Length - 1 || Text[LengthCounter + 1] != '<'))
					{
						Sb.Append('＃');
						continue;
					}
					else if (Text[LengthCounter] == '<' || (Text[LengthCounter] == '#' && LengthCounter < Text.Length - 1 && Text[LengthCounter + 1] == '<'))
					{
						// A '<' or '#<' starts a tag segment kept out of detection. If text is
						// already collected, the run ends here and the tag is read on the next
						// pass.
						if (Sb.Length > 0)
						{
							break;
						}
						Escape = true;
						NeedTranslate = false;
					}
				}
				Sb.Append(Text[LengthCounter]);
				if (Text[LengthCounter] == '>' && Escape == true)
				{
					Escape = false;
					LengthCounter += 1;
					break;
				}
			}
			if (Utils.IsASCIIText(Sb.ToString()))
			{
				NeedTranslate = false;
			}
			if (NeedTranslate)
			{
				string LangType = "";
				for(int i = 0; i < Sb.Length; i += 10)
				{
					// Detection runs on 10-character slices until one returns something other than
					// "Error". A 23-character segment is tried at offsets 0, 10 and 20 with
					// lengths 10, 10 and 3.
					int splitLength = i + 10 < Sb.Length ? 10 : (Sb.Length - i);
					LangType = DeepLTranslate.GetLanguageType(Sb.ToString(i, splitLength));
					if (Utils.EqualString(LangType, "Error", false) == false)
					{
						break;
					}
				}
				IsKorean = Utils.EqualString(LangType, "ko", false);
				if(IsKorean == true)
					break;
			}
		}
	}
}
