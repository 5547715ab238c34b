/*
 * Holds one row of a byte-per-column sheet: a reader pushes each cell's bytes by column index,
 * then PostRead turns the collected bytes into strings and a language type. Columns 0 and 7 act
 * only as flags. Columns 1 to 6 hold the key, the language tag, and the KOR, CN, JAP and
 * KOR_Service text.
 */
using System;

namespace ArteryGearTranslator;

class I18nSheetRowData : IRowData
{
	public bool bConfirm;
	byte[] KeyBuilder;
	byte[] KORBuilder;
	byte[] LangTypeStrBuilder;
	byte[] CNBuilder;
	byte[] JAPBuilder;
	byte[] KOR_ServiceBuilder;
	public string Key = "";
	public string KOR = "";
	public string LangTypeStr = "";
	public string CN = "";
	public string JAP = "";
	public string KOR_Service = "";
	public ELangType LangType;
	public bool bIsNotKor_ServiceKorean;
	public bool bNeedTranslate;
	public I18nSheetRowData()
	{
		KeyBuilder = Array.Empty<byte>();
		KORBuilder = Array.Empty<byte>();
		LangTypeStrBuilder = Array.Empty<byte>();
		CNBuilder = Array.Empty<byte>();
		JAPBuilder = Array.Empty<byte>();
		KOR_ServiceBuilder = Array.Empty<byte>();
	}
	public void PushByte(byte Byte, int Index)
	{
		// Any byte pushed for column 0 or 7 sets its flag, so a non-empty cell reads as true.
		// Indices outside 0 to 7 are ignored.
		switch (Index)
		{
			case 0:
				{
					bConfirm = true; break;
				}
			case 1:
				{
					Utils.AddByteToArray(ref KeyBuilder, Byte); break;
				}
			case 2:
				{
					Utils.AddByteToArray(ref LangTypeStrBuilder, Byte); break;
				}
			case 3:
				{
					Utils.AddByteToArray(ref KORBuilder, Byte); break;
				}
			case 4:
				{
					Utils.AddByteToArray(ref CNBuilder, Byte); break;
				}
			case 5:
				{
					Utils.AddByteToArray(ref JAPBuilder, Byte); break;
				}
			case 6:
				{
					Utils.AddByteToArray(ref KOR_ServiceBuilder, Byte); break;
				}
			case 7:
				{
					bIsNotKor_ServiceKorean = true; break;
				}
		}
	}
	public string GetKey()
	{
		return Key;
	}
	public void PostRead()
	{
		Key = Utils.ByteToString(KeyBuilder);
		KOR = Utils.ByteToString(KORBuilder);
		LangTypeStr = Utils.ByteToString(LangTypeStrBuilder);
		CN = Utils.ByteToString(CNBuilder);
		JAP = Utils.ByteToString(JAPBuilder);
		KOR_Service = Utils.ByteToString(KOR_ServiceBuilder);

		// Only a "KOR" or "JAP" tag picks those types. An empty or unknown tag falls through to
		// CN.
		if (Utils.EqualString("KOR", LangTypeStr, false))
		{
			LangType = ELangType.KOR;
		}
		else if (Utils.EqualString("JAP", LangTypeStr, false))
		{
			LangType = ELangType.JAP;
		}
		else
		{
			LangType = ELangType.CN;
		}

		// Resetting drops the raw bytes, so calling PostRead again without new pushes would
		// overwrite the text with empty strings.
		KeyBuilder = Array.Empty<byte>();
		KORBuilder = Array.Empty<byte>();
		LangTypeStrBuilder = Array.Empty<byte>();
		CNBuilder = Array.Empty<byte>();
		JAPBuilder = Array.Empty<byte>();
		KOR_ServiceBuilder = Array.Empty<byte>();
	}
	public bool NeedValidate()
	{
		// A row is validated only if it has KOR text, is not confirmed, and is not tagged as
		// Korean source.
		return KOR.Length > 0 && bConfirm == false && LangType != ELangType.KOR;
	}
	public string GetKOR()
	{
		return KOR;
	}
	public void SetKOR(string kor)
	{
		KOR = kor;
	}
}
