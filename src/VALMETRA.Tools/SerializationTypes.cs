/*
 * Each wrapper holds one value and copies its bytes into a caller's buffer at an index. Serialize
 * and Unserialize return how many bytes were written or read, and callers add that to the index to
 * place the next value. Numbers, booleans and tick counts go through BitConverter, so their byte
 * order is the machine's. Strings and lists write an Int32 count first, enums reuse the integer
 * wrapper, and the raw buffer wrapper writes no length at all. Serialize never grows the target,
 * so the caller sizes it beforehand, for example from GetObjectSize.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace VALMETRA.Tools
{
	/*---------*/
	/* SHORT */


	public class	SerializableShort : IAGPSerializable
	{
		public SerializableShort()
		{
		}

		public SerializableShort(Int16 Value)
		{
			this.Value=Value;
		}
		
		/// <summary>
		/// Convert.ToInt16 throws OverflowException outside -32768..32767, so
		/// SerializableShort(40000) fails instead of wrapping; SerializableObject builds its member
		/// count through this constructor.
		/// </summary>
		public SerializableShort(Int32 Value)
		{
			this.Value=Convert.ToInt16(Value);
		}
		
		public static implicit operator Int16(SerializableShort Value)
		{
			return Value.Value;
		}

		public static implicit operator SerializableShort(Int16 Value)
		{
			return new SerializableShort(Value);
		}

		public Int32 Serialize(Byte[] Buffer, Int32 Index)
		{
			// BitConverter gives 2 bytes in machine byte order, and the copy needs Index+2 to fit
			// inside Buffer.
			Byte[]	Tmp=BitConverter.GetBytes(Value);

			Array.Copy(Tmp, 0, Buffer, Index, Tmp.Length);
			return GetObjectSize();
		}

		public Int32 Unserialize(Byte[] Buffer, Int32 Index)
		{
			Value=BitConverter.ToInt16(Buffer, Index);
			return GetObjectSize();
		}
		
		public Int32 GetObjectSize()
		{
			return ObjectSize;
		}

		private	static	Int32	ObjectSize=BitConverter.GetBytes((Int16)0).Length;
		private	Int16	Value;
	}

	/*-----------*/
	/* INTEGER */

	public class	SerializableInteger : IAGPSerializable
	{
		public SerializableInteger()
		{
		}

		public SerializableInteger(Int32 Value)
		{
			this.Value=Value;
		}

		public static implicit operator Int32(SerializableInteger Value)
		{
			return Value.Value;
		}

		public static implicit operator SerializableInteger(Int32 Value)
		{
			return new SerializableInteger(Value);
		}

		public Int32 Serialize(Byte[] Buffer, Int32 Index)
		{
			// Four bytes in machine byte order; the length prefixes of strings and lists use this
			// same layout.
			Byte[]	Tmp=BitConverter.GetBytes(Value);

			Array.Copy(Tmp, 0, Buffer, Index, Tmp.Length);
			return GetObjectSize();
		}

		public Int32 Unserialize(Byte[] Buffer, Int32 Index)
		{
			Value=BitConverter.ToInt32(Buffer, Index);
			return GetObjectSize();
		}
		
		public Int32 GetObjectSize()
		{
			return ObjectSize;
		}
		
		private	static	Int32	ObjectSize=BitConverter.GetBytes(0).Length;
		private Int32	Value;
	}
	
	/*-----------*/
	/* LONG INTEGER */

	public class	SerializableLong : IAGPSerializable
	{
		public SerializableLong()
		{
		}

		public SerializableLong(Int64 Value)
		{
			this.Value=Value;
		}

		public static implicit operator Int64(SerializableLong Value)
		{
			return Value.Value;
		}

		public static implicit operator SerializableLong(Int64 Value)
		{
			return new SerializableLong(Value);
		}

		public Int32 Serialize(Byte[] Buffer, Int32 Index)
		{
			Byte[]	Tmp=BitConverter.GetBytes(Value);

			Array.Copy(Tmp, 0, Buffer, Index, Tmp.Length);
			return GetObjectSize();
		}

		public Int32 Unserialize(Byte[] Buffer, Int32 Index)
		{
			Value=BitConverter.ToInt64(Buffer, Index);
			return GetObjectSize();
		}
		
		public Int32 GetObjectSize()
		{
			return ObjectSize;
		}
		private	static	Int32	ObjectSize=BitConverter.GetBytes((Int64)0).Length;
		private Int64	Value;
	}
	
	/*-----------*/
	/* BOOLEAN */

	public class	SerializableBoolean : IAGPSerializable
	{
		public SerializableBoolean()
		{
		}

		public SerializableBoolean(Boolean Value)
		{
			this.Value=Value;
		}

		public static implicit operator Boolean(SerializableBoolean Value)
		{
			return Value.Value;
		}

		public static implicit operator SerializableBoolean(Boolean Value)
		{
			return new SerializableBoolean(Value);
		}

		public Int32 Serialize(Byte[] Buffer, Int32 Index)
		{
			// BitConverter gives one byte, 1 for true and 0 for false; on reading, ToBoolean
			// treats any non-zero byte as true.
			Byte[]	Tmp=BitConverter.GetBytes(Value);

			Array.Copy(Tmp, 0, Buffer, Index, Tmp.Length);
			return GetObjectSize();
		}

		public Int32 Unserialize(Byte[] Buffer, Int32 Index)
		{
			Value=BitConverter.ToBoolean(Buffer, Index);
			return GetObjectSize();
		}
		
		public Int32 GetObjectSize()
		{
			return ObjectSize;
		}

		private	static	Int32	ObjectSize=BitConverter.GetBytes(false).Length;
		private Boolean	Value;
	}
	
	/*-----------*/
	/* DATE TIME */

	public class	SerializableDateTime : IAGPSerializable
	{
		public SerializableDateTime()
		{
		}

		public SerializableDateTime(DateTime Value)
		{
			this.Value=Value;
		}

		public static implicit operator DateTime(SerializableDateTime Value)
		{
			return Value.Value;
		}

		public static implicit operator SerializableDateTime(DateTime Value)
		{
			return new SerializableDateTime(Value);
		}

		public Int32 Serialize(Byte[] Buffer, Int32 Index)
		{
			// Only Ticks are stored, so DateTime.Kind is not kept: Unserialize builds a DateTime
			// whose Kind is Unspecified.
			Byte[]	Tmp=BitConverter.GetBytes(Value.Ticks);

			Array.Copy(Tmp, 0, Buffer, Index, Tmp.Length);
			return GetObjectSize();
		}

		public Int32 Unserialize(Byte[] Buffer, Int32 Index)
		{
			Value=new DateTime(BitConverter.ToInt64(Buffer, Index));
			return GetObjectSize();
		}

		public Int32 GetObjectSize()
		{
			return ObjectSize;
		}

		private	static	Int32	ObjectSize=BitConverter.GetBytes((long)0).Length;
		/// <summary>
		/// A wrapper built without a value serializes the time of its construction, not
		/// DateTime.MinValue.
		/// </summary>
		private DateTime	Value=DateTime.Now;
	}

	/*---------------*/
	/* ENUMERATION */

	public class SerializableEnum<T> : IAGPSerializable
	{
		public SerializableEnum()
		{
			// The enum check runs at construction rather than as a generic constraint, so
			// SerializableEnum<int> compiles and throws here.
			if (!typeof(T).IsEnum)
				throw new Exception("The type of this template class id not Enumeration");
		}
		
		public SerializableEnum(T Value)
		{
			if (!typeof(T).IsEnum)
				throw new Exception("The type of this template class id not Enumeration");
			
			// Enum.GetValues returns members sorted by the unsigned magnitude of their values, not
			// in declaration order, and the stored number is the position in that order, so adding
			// members can change what stored data means. Example: members A=0, B=5, C=9 store B as
			// 1 and a non-member 7 as 3+7=10.
			Array	Values=Enum.GetValues(typeof(T));
			Int32	Index=Array.IndexOf(Values, Value);
			Int32	Raw=Index<0 ? Convert.ToInt32(Value) : 0;

			// A value that is no member, such as a combination of flags, is stored after the members' indexes, or as itself when negative
			this.Value=Index>=0 ? Index : Raw>=0 ? Values.Length+Raw : Raw;
		}
		
		public static implicit operator T(SerializableEnum<T> Value)
		{
			Array	Values=Enum.GetValues(typeof(T));
			// Reverses the constructor: with three members, 1 gives the second member, 10 gives
			// 10-3=7, and a negative number such as -2 goes to Enum.ToObject unchanged.
			Int32	Index=Value.Value;

			if (Index>=0 && Index<Values.Length)
				return (T)Values.GetValue(Index);
			return (T)Enum.ToObject(typeof(T), Index>=0 ? Index-Values.Length : Index);
		}

		public static implicit operator SerializableEnum<T>(T Value)
		{
			return new SerializableEnum<T>(Value);
		}

		public Int32 Serialize(Byte[] Buffer, Int32 Index)
		{
			return Value.Serialize(Buffer, Index);
		}

		public Int32 Unserialize(Byte[] Buffer, Int32 Index)
		{
			return Value.Unserialize(Buffer, Index);
		}
		
		public Int32 GetObjectSize()
		{
			return Value.GetObjectSize();
		}

		private	static	Int32				ObjectSize=BitConverter.GetBytes(0).Length;
		/// <summary>
		/// Starts at 0, so a default-built wrapper converts back to the first member in GetValues
		/// order.
		/// </summary>
		private SerializableInteger	Value=0;
	}
	
	/*--------*/
	/* GUIDS */

	public class	SerializableGuid : IAGPSerializable
	{
		public SerializableGuid()
		{
		}

		public SerializableGuid(Guid Value)
		{
			this.Value=Value;
		}

		public static implicit operator Guid(SerializableGuid Value)
		{
			return Value.Value;
		}

		public static implicit operator SerializableGuid(Guid Value)
		{
			return new SerializableGuid(Value);
		}

		public Int32 Serialize(Byte[] Buffer, Int32 Index)
		{
			// Guid.ToByteArray gives a fixed 16-byte layout that the Guid(byte[]) constructor
			// reads back.
			Byte[]	Tmp=Value.ToByteArray();

			Array.Copy(Tmp, 0, Buffer, Index, Tmp.Length);
			return GetObjectSize();
		}

		public Int32 Unserialize(Byte[] Buffer, Int32 Index)
		{
			// The bytes are copied into their own array because the Guid constructor takes a whole
			// array of exactly 16 bytes, not an offset into a larger one.
			Byte[]	Tmp=new Byte[GetObjectSize()];

			Array.Copy(Buffer, Index, Tmp, 0, GetObjectSize());
			Value=new Guid(Tmp);
			return GetObjectSize();
		}

		public Int32 GetObjectSize()
		{
			return ObjectSize;
		}
		private	static	Int32 ObjectSize;
		private Guid	Value;
		
		static	SerializableGuid()
		{
			ObjectSize=Guid.Empty.ToByteArray().Length;
		}
	}

	/*--------*/
	/* STRING */
	
	public class	SerializableString : IAGPSerializable
	{
		public SerializableString()
		{
		}

		public SerializableString(String Value)
		{
			this.Value=Value;
		}

		public static implicit operator String(SerializableString Value)
		{
			return Value.Value;
		}

		public static implicit operator SerializableString(String Value)
		{
			return new SerializableString(Value);
		}

		public Int32 Serialize(Byte[] Buffer, Int32 Index)
		{
			// Writes the character count, not the byte count, then two bytes per UTF-16
			// little-endian character: "AB" takes 4+4=8 bytes. Index only moves locally, and the
			// returned size comes from GetObjectSize, which counts both parts.
			Index+=new SerializableInteger(Value.Length).Serialize(Buffer, Index);
			Encoding.Unicode.GetBytes(Value, 0, Value.Length, Buffer, Index);
			return GetObjectSize();
		}

		public Int32 Unserialize(Byte[] Buffer, Int32 Index)
		{
			SerializableInteger	Size=new SerializableInteger();

			Index+=Size.Unserialize(Buffer, Index);
			// The prefix is doubled to get the byte count; Value becomes the decoded text, so
			// GetObjectSize afterwards equals the bytes just read.
			Value=Encoding.Unicode.GetString(Buffer, Index, (Int32)Size*2);
			return GetObjectSize();
		}

		public Int32 GetObjectSize()
		{
			return Value.Length*2+new SerializableInteger(Value.Length).GetObjectSize();
		}
		/// <summary>
		/// Defaults to the empty string, so a new wrapper serializes as a 4-byte zero count.
		/// </summary>
		private String	Value="";
	}

	/*----------*/
	/* BUFFER */

	public class	SerializableBuffer :IAGPSerializable
	{
		public SerializableBuffer()
		{
		}

		public SerializableBuffer(Byte[] Value)
		{
			// An empty array leaves Buffer null, so converting back to Byte[] yields null rather
			// than an empty array; the source is copied, so later changes to it are not seen here.
			if (Value.Length>0)
			{
				Buffer=new Byte[Value.Length];
				Array.Copy(Value, Buffer, Value.Length);
			}
		}

		public static implicit operator Byte[](SerializableBuffer Value)
		{
			return Value.Buffer;
		}

		public static implicit operator SerializableBuffer(Byte[] Value)
		{
			return new SerializableBuffer(Value);
		}
		
		public Int32 Serialize(Byte[] Buffer, Int32 Index)
		{
			// No length is written, so a reader cannot tell from the bytes alone where this data
			// ends.
			if (this.Buffer!=null)
				Array.Copy(this.Buffer, 0, Buffer, Index, this.Buffer.Length);
			return GetObjectSize();
		}

		public Int32 Unserialize(Byte[] Buffer, Int32 Index)
		{
			this.Buffer=null;
			// Takes every byte from Index to the end of Buffer, so it must be the last value read,
			// or be handed a slice, as SerializableObject.Unserialize does using each member's
			// recorded size.
			if (Buffer.Length-Index > 0)
			{
				this.Buffer=new Byte[Buffer.Length-Index];
				Array.Copy(Buffer, Index, this.Buffer, 0, Buffer.Length-Index);
			}
			return GetObjectSize();
		}

		public Int32 GetObjectSize()
		{
			if (Buffer!=null)
				return Buffer.Length;
			return 0;
		}
		
		private	Byte[]	Buffer;
	}

	/*----------*/
	/* Liste serialisable */
	/* le type T doit implementer IAGPSerializable et avoir un constructeur par defaut
	*/
	
	public class	SerializableList<T> : List<T>, IAGPSerializable where T : IAGPSerializable, new()
	{
		public Int32 Serialize(Byte[] Buffer, Int32 Index)
		{
			// Layout: an Int32 item count, then each item in list order, each written at the
			// running offset Index+Size.
			Int32	Size=new SerializableInteger(Count).Serialize(Buffer, Index);
			
			ForEach(item=>{Size+=item.Serialize(Buffer, Index+Size);});
			return Size;
		}

		public Int32 Unserialize(Byte[] Buffer, Int32 Index)
		{
			SerializableInteger	Count=new SerializableInteger();
			Int32	Size=Count.Unserialize(Buffer, Index);
			
			// Rejects a negative count, and any count above the number of bytes left after the
			// prefix, before Clear runs, so on a bad buffer the list keeps its current contents.
			if ((Int32)Count<0 || (Int32)Count>Buffer.Length-(Index+Size))
				throw new Exception("Bad buffer.");
			
			Clear();
			for (int c=0; c<(Int32)Count; ++c)
			{
				// T's parameterless constructor supplies a fresh item for every entry; items
				// already in the list are dropped by Clear, not reused.
				T	Item=new T();

				Size+=Item.Unserialize(Buffer, Index+Size);
				Add(Item);
			}
			return	Size;
		}

		public Int32 GetObjectSize()
		{
			// Matches Serialize: 4 bytes for the count plus each item's own size, so an empty list
			// is 4 bytes.
			Int32	Size=new SerializableInteger(Count).GetObjectSize();
			ForEach(item=>{Size+=item.GetObjectSize();});
			return Size;
		}
	}
}
