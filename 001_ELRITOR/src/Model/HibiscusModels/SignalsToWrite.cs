/*
 * Builds a write request as bytes: a six-byte header of TypeRange, ValueFirst and ValueCount, then
 * ValuesArray encoded one of two ways chosen by TypeRange.
 */
using System;
using System.Linq;

namespace ELRITOR.Model.HibiscusModels;
public class SignalsToWrite
{
	public ushort																	TypeRange;                                                  //how many   from 0 2 4 8
	public ushort																	ValueFirst;                                                 //register_start 01 02 03 04 00 10 00 0A CRC LO CRC HI
	public ushort																	ValueCount;                                                 //register count
	public float[]																	ValuesArray;
	public MonitoringDevice															monitoringDevice;
	public byte[] ToByteArray()
	{
		byte[] _new = new byte[0];
		// On a little-endian machine, Reverse puts the high byte first, so 0x0102 is sent as 01
		// 02.
		_new = _new.Concat(BitConverter.GetBytes(TypeRange).Reverse()).ToArray();
		_new = _new.Concat(BitConverter.GetBytes(ValueFirst).Reverse()).ToArray();
		_new = _new.Concat(BitConverter.GetBytes(ValueCount).Reverse()).ToArray();
		if (TypeRange == 2)
		{
			int ind = 0;
			byte[] bytes = new byte[ValueCount];
			foreach (float signal in ValuesArray)
			{
				// Each value is truncated to one byte, so 1.7 is sent as 1.
				bytes[ind] = (byte)ValuesArray[ind];
				ind++;
			}
			_new = _new.Concat(bytes).ToArray();
		}
		else if (TypeRange == 8)
		{
			foreach (float signal in ValuesArray)
			{
				// Each float adds four bytes in machine order, not reversed like the header; other
				// TypeRange values add no values.
				byte[] bytes = BitConverter.GetBytes(signal);
				_new = _new.Concat(bytes).ToArray();
			}
		}
		return _new;
	}
}
