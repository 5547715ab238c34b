/*
 * Holds one row of the name sheet, keyed by its source text. Column 0 is a confirm flag set by any
 * byte, and columns 1 and 2 collect source and KOR bytes until PostRead decodes them and frees the
 * buffers.
 */
using System;

namespace ArteryGearTranslator;

class PlotNameSheetRowData : IRowData
{
	public bool bConfirm;
	byte[] SrcBuilder = Array.Empty<byte>();
	byte[] KORBuilder = Array.Empty<byte>();
	public string Src = "";
	public string KOR = "";

	public void PushByte(byte Byte, int Index)
	{
		switch (Index)
		{
			case 0:
				{
					bConfirm = true; break;
				}
			case 1:
				{
					Utils.AddByteToArray(ref SrcBuilder, Byte); break;
				}
			case 2:
				{
					Utils.AddByteToArray(ref KORBuilder, Byte); break;
				}
		}
	}
	public string GetKey()
	{
		return Src;
	}
	public void PostRead()
	{
		Src = Utils.ByteToString(SrcBuilder);
		KOR = Utils.ByteToString(KORBuilder);
		SrcBuilder = Array.Empty<byte>();
		KORBuilder = Array.Empty<byte>();
	}
	public bool NeedValidate()
	{
		return KOR.Length > 0 && bConfirm == false;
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
