/*
 * Placeholder that takes no bytes: every method returns 0 and leaves the buffer untouched, so
 * running offsets do not move.
 */
using System;

namespace VALMETRA.Tools
{
	public class SerializableNull : IAGPSerializable
	{
		public Int32 Serialize(Byte[] Buffer, Int32 Index)
		{
			return 0;
		}

		public Int32 Unserialize(Byte[] Buffer, Int32 Index)
		{
			return 0;
		}

		public Int32 GetObjectSize()
		{
			return 0;
		}
	}
}
