/*
 * Values write and read themselves at a byte index, each returning the number of bytes it used.
 */
using System;

namespace VALMETRA.Tools
{
	public interface IAGPSerializable
	{
		int Serialize(byte[] Buffer, int Index);
		int Unserialize(byte[] Buffer, int Index);

		int GetObjectSize();
	}
}
