/*
 * Translates every key of a shared string map into Korean through DeepLTranslate and stores the
 * result as that key's value. TranslateToKor starts one thread per non-empty key to run
 * TranslateSingleTask, then joins them all. Workers write back under a static lock. Each source is
 * split into line breaks, tags and text runs, and only non-ASCII runs are sent. Responses are
 * unescaped and repaired before being joined with the untouched parts.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;

namespace ArteryGearTranslator;

using stringMap = Dictionary<string, string>;

class TranslateKorean
{
	/// <summary>
	/// Static source-language choice, which PlotContentSheet.Translate sets before building its
	/// batches.
	/// </summary>
	public static ESrcLoc GLoc = ESrcLoc.CN;
	public stringMap StringMap;
	static object lockObject = new object();
	
	public TranslateKorean(stringMap InStringMap)
	{
		// The map is kept by reference, so results written here are seen by whoever passed it in.
		StringMap = InStringMap;
	}
	public void TranslateSingleTask(string Src)
	{
		StringBuilder EscapeStr = new StringBuilder();
		int Len = 0;

		while (Len < Src.Length)
		{
			bool NeedTranslate = true;
			StringBuilder Sb = new StringBuilder();
			bool Escape = false;
			bool EscapeBracket = false;
			for (; Len < Src.Length; Len++)
			{
				if (Src[Len] == '\n')
				{
					if (Sb.Length == 0)
					{
						Sb.Append(Src[Len]);
						NeedTranslate = false;
						Len += 1;
					}
					break;
				}
				else if (Src[Len] == '\\' && Len < Src.Length - 1 && Src[Len + 1] == 'n')
				{
					if (Sb.Length == 0)
					{
						Sb.Append(Src[Len]);
						Sb.Append(Src[Len + 1]);
						NeedTranslate = false;
						Len += 2;
					}
					break;
				}
				else if (!Escape)
				{
					if (Src[Len] == '%')
					{
						Sb.Append('％');
						continue;
					}
					else if (Src[Len] == '&')
					{
						Sb.Append('＆');
						continue;
					}
					else if (Src[Len] == '#' && (Len >= Src.Length - 1 || Src[Len + 1] != '<'))
					{
						Sb.Append('＃');
						continue;
					}
					if (Src[Len] == '<' || (Src[Len] == '#' && Len < Src.Length - 1 && Src[Len + 1] == '<'))
					{
						if (Sb.Length > 0)
						{
							break;
						}
						Escape = true;
						NeedTranslate = false;
					}
				}
				Sb.Append(Src[Len]);
				if (Src[Len] == '>' && Escape == true)
				{
					Escape = false;
					EscapeBracket = true;
					Len += 1;
					break;
				}
			}
			if (Utils.IsASCIIText(Sb.ToString()))
			{
				NeedTranslate = false;
			}
			else if (EscapeBracket == true)
			{
				// Remove ><
				Sb.Remove((Sb.Length - 1), 1);
				// For a bracketed run that is not pure ASCII, '>' and '<' are dropped and the rest
				// is translated. "<名>" becomes "名", and "#<名>" keeps its '#' as "#名".
				Sb.Remove(Sb[0] == '#' ? 1 : 0, 1);
				NeedTranslate = true;
			}
			if (NeedTranslate == false)
			{
				EscapeStr.Append(Sb.ToString());
			}
			else
			{
				bool NeedToMatchOriginalString = false;
				int Error = 0;
				string Result;
				do
				{
					Result = DeepLTranslate.Translate(Sb.ToString(), ref Error);
					// On an API error the whole source maps to an empty string, and its partly
					// built result is dropped.
					if (Error != 0)
					{
						EscapeStr.Clear();
						lock (lockObject)
						{
							StringMap[Src] = "";
						}
						return;
					}
				} while (Error != 0);

				try
				{
					// The text is taken between the first "text":" marker and the closing "}]}".
					// If the marker is missing, indexing the split throws and the catch leaves the
					// map entry unchanged.
					string DataAreaOnly = Result.Split("text\":\"")[1].Split("\"}]}")[0];
					int TranslatedStart = EscapeStr.Length;

					// Mutate translated string.
					bool HasQuote = false;
					// Translated string by API can contain double quote, which will be parsed as string escapement.
					// We need to recovery the string like "AA"CCC"BBB to “AA”CCC“BBB
					bool IsInBracket = false;
					for (int InnerLen = 0; InnerLen < DataAreaOnly.Length; InnerLen++)
					{
						// Full-width percent, ampersand and hash are turned back into the ASCII
						// characters swapped out before sending.
						if (DataAreaOnly[InnerLen] == '％')
						{
							EscapeStr.Append('%');
						}
						else if (DataAreaOnly[InnerLen] == '＆')
						{
							EscapeStr.Append('&');
						}
						else if (DataAreaOnly[InnerLen] == '＃')
						{
							EscapeStr.Append('#');
						}
						else if (DataAreaOnly[InnerLen] == '{')
						{
							IsInBracket = true;
							EscapeStr.Append('{');
						}
						else if (DataAreaOnly[InnerLen] == '}')
						{
							// A '}' with no open '{' in this run gets a '{' inserted before the
							// digits just written, so "abc12" followed by '}' becomes "abc{12}".
							if (IsInBracket == false)
							{
								// Only string and }, so we appended { to the front first so now..
								// Let's search for number here
								for (int i = EscapeStr.Length - 1; i > -1; i--)
								{
									if (Utils.IsNumber(EscapeStr[i]) == false)
									{
										EscapeStr.Insert(i + 1, '{');
										break;
									}
								}
							}
							EscapeStr.Append('}');
							IsInBracket = false;
						}
						else if (DataAreaOnly[InnerLen] == '"' || DataAreaOnly[InnerLen] == '\'')
						{
							// Straight double and single quotes alternate between opening and
							// closing curly quotes.
							if (HasQuote == false)
							{
								HasQuote = true;
								EscapeStr.Append('“');
							}
							else
							{
								HasQuote = false;
								EscapeStr.Append('”');
							}
						}
						else if (DataAreaOnly[InnerLen] == '\\')
						{
							switch (DataAreaOnly[++InnerLen])
							{
								case 't':
									{
										EscapeStr.Append('\t'); break;
									}
								case 'n':
									{
										EscapeStr.Append('\n'); break;
									}
								case 'r':
									{
										EscapeStr.Append('\r'); break;
									}
								case '"':
									{
										if (HasQuote == false)
										{
											HasQuote = true;
											EscapeStr.Append('“');
										}
										else
										{
											HasQuote = false;
											EscapeStr.Append('”');
										}
										break;
									}
								case '\'':
									{
										EscapeStr.Append('\''); break;
									}
								case '\\':
									{
										EscapeStr.Append('\\'); break;
									}
								default:
									{
										EscapeStr.Append(DataAreaOnly[InnerLen - 1]);
										EscapeStr.Append(DataAreaOnly[InnerLen]);
										break;
									}
							}
						}
						else
						{
							EscapeStr.Append(DataAreaOnly[InnerLen]);
						}
					}
					NeedToMatchOriginalString = true;

					// In special case which braket is unclosed, try to determine closed point.
					if (IsInBracket)
					{
						// A '{' left open is closed at the first non-digit after its digits, so
						// "{12abc" becomes "{12}abc". The scan covers everything built so far for
						// this source.
						for (int i = 0; IsInBracket && i < EscapeStr.Length; i++)
						{
							if (EscapeStr[i] == '{')
							{
								for (int j = i + 1; j < EscapeStr.Length; j++)
								{
									if (Utils.IsNumber(EscapeStr[j]) == false)
									{
										if (EscapeStr[j] == '}')
										{
											i = j - 1;
											break;
										}
										else if (EscapeStr[j] != '}')
										{
											EscapeStr.Insert(j, '}');
											IsInBracket = false;
											break;
										}
									}
								}
							}
						}
					}

					if (EscapeBracket)
					{
						// The translated part of a bracketed run is wrapped in 〈 and 〉 in place of
						// the stripped '<' and '>'.
						EscapeStr.Insert(TranslatedStart, '〈');
						EscapeStr.Append('〉');
					}
				}
				catch
				{
					EscapeStr.Clear();
					return;
				}

				if (NeedToMatchOriginalString == false)
				{
					EscapeStr.Append(Sb.ToString());
				}
			}
		}
		lock (lockObject)
		{
			StringMap[Src] = EscapeStr.ToString();
		}
	}
	public void TranslateToKor()
	{
		// Dispatch multiple tasks
		Thread[] Threads = Array.Empty<Thread>();
		foreach (var It in StringMap)
		{
			if (It.Key.Length > 0)
			{
				Thread newThread = new Thread(() =>
				{					
					TranslateSingleTask(It.Key);
				});
				newThread.Start();
				Utils.AddElement<Thread>(ref Threads, newThread);
			}
		}
		foreach (var It in Threads)
		{
			It.Join();
		}
	}
}
