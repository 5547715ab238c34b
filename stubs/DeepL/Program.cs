// Stands in for the DeepL translate service (POST /v2/translate) on this machine, which cannot
// reach DeepL. It tells the source language from the text's script and "translates" only the
// phrases of a glossary file; it is no translator. Start: dotnet run --project stubs/DeepL -- PORT GLOSSARY
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace DeepLStub;

class Program
{
	static List<KeyValuePair<string, string>> Glossary = new List<KeyValuePair<string, string>>();

	static void Main(string[] args)
	{
		foreach (var Line in File.ReadAllLines(args[1], Encoding.UTF8))
		{
			int Tab = Line.IndexOf('\t');
			if (Tab > 0)
			{
				Glossary.Add(new KeyValuePair<string, string>(Line.Substring(0, Tab), Line.Substring(Tab + 1)));
			}
		}
		Glossary.Sort((A, B) => B.Key.Length.CompareTo(A.Key.Length));

		var Listener = new HttpListener();
		Listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/v2/translate/");
		Listener.Start();
		Console.WriteLine("DeepL stand-in listening on port " + args[0]);
		while (true)
		{
			Answer(Listener.GetContext());
		}
	}

	static void Answer(HttpListenerContext Context)
	{
		var Form = new Dictionary<string, string>();
		string Body = new StreamReader(Context.Request.InputStream, Encoding.UTF8).ReadToEnd();
		foreach (var Field in Body.Split('&'))
		{
			int Equal = Field.IndexOf('=');
			if (Equal > 0)
			{
				// Repeated fields overwrite each other, so this stub translates only the last text
				// field, unlike DeepL, which returns one translation per text field.
				Form[WebUtility.UrlDecode(Field.Substring(0, Equal))] = WebUtility.UrlDecode(Field.Substring(Equal + 1));
			}
		}

		string Auth = Context.Request.Headers["Authorization"] ?? "";
		string Json = "";
		// Any non-empty key passes here, while DeepL answers 403 to a key it does not know.
		if (!Auth.StartsWith("DeepL-Auth-Key ") || Auth.Length == "DeepL-Auth-Key ".Length)
		{
			Context.Response.StatusCode = 403;
		}
		else if (!Form.ContainsKey("text"))
		{
			Context.Response.StatusCode = 400;
		}
		else
		{
			string Text = Form["text"];
			// target_lang is never read, so leaving it out gives no 400 here as it does at DeepL.
			Json = "{\"translations\":[{\"detected_source_language\":\"" + Detect(Text) + "\",\"text\":\"" + Escape(Translate(Text)) + "\"}]}";
			Context.Response.ContentType = "application/json; charset=utf-8";
		}
		byte[] Data = Encoding.UTF8.GetBytes(Json);
		Context.Response.ContentLength64 = Data.Length;
		Context.Response.OutputStream.Write(Data, 0, Data.Length);
		Context.Response.Close();
	}

	static string Detect(string Text)
	{
		string Found = "EN";
		foreach (char Char in Text)
		{
			if ((Char >= 0xAC00 && Char <= 0xD7A3) || (Char >= 0x1100 && Char <= 0x11FF) || (Char >= 0x3130 && Char <= 0x318F))
			{
				return "KO";
			}
			if (Char >= 0x3040 && Char <= 0x30FF)
			{
				Found = "JA";
			}
			else if (Found == "EN" && ((Char >= 0x4E00 && Char <= 0x9FFF) || (Char >= 0x3400 && Char <= 0x4DBF)))
			{
				Found = "ZH";
			}
		}
		return Found;
	}

	static string Translate(string Text)
	{
		var Result = new StringBuilder();
		for (int i = 0; i < Text.Length;)
		{
			bool bReplaced = false;
			foreach (var Word in Glossary)
			{
				if (Text.AsSpan(i).StartsWith(Word.Key, StringComparison.Ordinal))
				{
					Result.Append(Word.Value);
					i += Word.Key.Length;
					bReplaced = true;
					break;
				}
			}
			if (!bReplaced)
			{
				Result.Append(Text[i++]);
			}
		}
		return Result.ToString();
	}

	static string Escape(string Text)
	{
		var Result = new StringBuilder();
		foreach (char Char in Text)
		{
			if (Char == '"' || Char == '\\')
			{
				Result.Append('\\').Append(Char);
			}
			else if (Char == '\n')
			{
				Result.Append("\\n");
			}
			else if (Char == '\r')
			{
				Result.Append("\\r");
			}
			else if (Char == '\t')
			{
				Result.Append("\\t");
			}
			else if (Char < 0x20)
			{
				Result.Append("\\u").Append(((int)Char).ToString("x4"));
			}
			else
			{
				Result.Append(Char);
			}
		}
		return Result.ToString();
	}
}
