/*
 * Checks that the VALMETRA.Tools serializers give back what they wrote: plain values packed one
 * after another into one buffer, a SerializableObject read by a type that knows fewer members, and
 * a SerializableList whose count is then corrupted. Each Serialize and Unserialize returns the
 * number of bytes it used. The tests add these up to step through the buffer and to check that
 * reading ends exactly where writing did.
 */
using System;
using System.IO;
using VALMETRA.Tools;
using Xunit;

namespace VALMETRA.Tests
{
	public class ToolsTests
	{
		[Fact]
		public void EveryValueComesBackFromOneBuffer()
		{
			// A fixed time and a fresh Guid give values whose equality after the round trip is
			// exact.
			var When = new DateTime(2026, 12, 13, 10, 20, 30);
			var Id = Guid.NewGuid();
			IAGPSerializable[] Written =
			{
				new SerializableShort(-12), new SerializableInteger(123456), new SerializableLong(1L << 40),
				new SerializableBoolean(true), new SerializableDateTime(When), new SerializableEnum<DayOfWeek>(DayOfWeek.Friday),
				new SerializableGuid(Id), new SerializableString("héllo"), new SerializableNull(), new SerializableEnum<FileAttributes>(FileAttributes.ReadOnly | FileAttributes.Hidden),
				new SerializableBuffer(new byte[] { 1, 2, 3 })
			};
			// The buffer only needs to be large enough for the eleven values; it is cut to the
			// bytes actually written so the read-back can be checked to stop at its exact length.
			var Buffer = new byte[100];
			int Index = 0;
			foreach (var Value in Written)
			{
				int Size = Value.Serialize(Buffer, Index);
				// GetObjectSize must equal what Serialize writes, because the object and list
				// tests below size their buffers from it.
				Assert.Equal(Value.GetObjectSize(), Size);
				Index += Size;
			}
			Array.Resize(ref Buffer, Index);

			var Short = new SerializableShort(); var Integer = new SerializableInteger(); var Long = new SerializableLong();
			var Boolean = new SerializableBoolean(); var Date = new SerializableDateTime(); var Day = new SerializableEnum<DayOfWeek>();
			var Guid2 = new SerializableGuid(); var Text = new SerializableString(); var Flags = new SerializableEnum<FileAttributes>(); var Bytes = new SerializableBuffer();
			Index = 0;
			// Values must be read in the order they were written; a SerializableNull takes the
			// null's place so the later values line up.
			foreach (var Value in new IAGPSerializable[] { Short, Integer, Long, Boolean, Date, Day, Guid2, Text, new SerializableNull(), Flags, Bytes })
				Index += Value.Unserialize(Buffer, Index);

			Assert.Equal(Buffer.Length, Index);
			Assert.Equal(-12, (short)Short);
			Assert.Equal(123456, (int)Integer);
			Assert.Equal(1L << 40, (long)Long);
			Assert.True(Boolean);
			Assert.Equal(When, (DateTime)Date);
			Assert.Equal(DayOfWeek.Friday, (DayOfWeek)Day);
			Assert.Equal(Id, (Guid)Guid2);
			Assert.Equal("héllo", (string)Text);
			Assert.Equal(FileAttributes.ReadOnly | FileAttributes.Hidden, (FileAttributes)Flags);
			Assert.Equal(new byte[] { 1, 2, 3 }, (byte[])Bytes);
		}

		class Writer : SerializableObject
		{
			public SerializableInteger First = 1;
			public SerializableBuffer Data = new byte[] { 4, 5 };
			/// <summary>
			/// The Reader has no member named Extra, so this member checks that unserializing skips
			/// it and still finds Last after it.
			/// </summary>
			public SerializableString Extra = "not known to the reader";
			public SerializableString Last = "last";
			public Writer()
			{
				Add("First", () => First);
				Add("Data", () => Data);
				Add("Extra", () => Extra);
				Add("Last", () => Last);
			}
		}

		class Reader : SerializableObject
		{
			public SerializableInteger First = 0;
			/// <summary>
			/// Data starts empty; the test checks that it comes back holding exactly the two
			/// written bytes.
			/// </summary>
			public SerializableBuffer Data = new SerializableBuffer();
			public SerializableString Last = "";
			public Reader()
			{
				Add("First", () => First);
				Add("Data", () => Data);
				Add("Last", () => Last);
			}
		}

		[Fact]
		public void ObjectReaderSkipsAnUnknownMemberAndKeepsABufferToItsSize()
		{
			var Written = new Writer();
			var Buffer = new byte[Written.GetObjectSize()];
			Assert.Equal(Buffer.Length, Written.Serialize(Buffer, 0));

			var Read = new Reader();
			Assert.Equal(Buffer.Length, Read.Unserialize(Buffer, 0));
			Assert.Equal(1, (int)Read.First);
			Assert.Equal(new byte[] { 4, 5 }, (byte[])Read.Data);
			Assert.Equal("last", (string)Read.Last);
		}

		[Fact]
		public void ListComesBackAndABadCountThrows()
		{
			// The strings convert implicitly to SerializableString, which is what lets the
			// collection initializer take them.
			var Written = new SerializableList<SerializableString> { "a", "bc" };
			var Buffer = new byte[Written.GetObjectSize()];
			Assert.Equal(Buffer.Length, Written.Serialize(Buffer, 0));

			var Read = new SerializableList<SerializableString>();
			Assert.Equal(Buffer.Length, Read.Unserialize(Buffer, 0));
			Assert.Equal(new[] { "a", "bc" }, Read.ConvertAll(x => (string)x));

			// Writes an integer at offset 0 over the place where the test expects the list's
			// count, giving a count larger than the buffer holds; Unserialize must then throw "Bad
			// buffer.".
			new SerializableInteger(Buffer.Length).Serialize(Buffer, 0);
			Assert.Equal("Bad buffer.", Assert.Throws<Exception>(() => Read.Unserialize(Buffer, 0)).Message);
		}
	}
}
