// Text Encoding: UNICODE
// Endianness: machine dependant
// Tab size: 4

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace VALMETRA.Tools
{
	/// <summary>
	/// Classe de serialisation d'un object "intelligeante"
	/// </summary>
	
	public class	SerializableObject : IAGPSerializable
	{
		protected delegate IAGPSerializable GetValue();
		protected class NamedObject
		{
			public GetValue Getter;
			
			public IAGPSerializable Value
			{
				get
				{
					return Getter();
				}
			}
		}
		
		protected Dictionary<string, NamedObject>		Objects;
				
		public SerializableObject()
		{
			Objects = new Dictionary<string, NamedObject>();
		}
		
		/// <summary>
		/// Ajoute un membre au liste des membres serialisable
		/// </summary>
		/// <param name="Name">
		/// Le nom de l'objets;
		/// </param>
		/// <param name="Getter">
		/// Un delegate permetant la récupération dynamique de la réference (exemple : ()=>{return Objet;})
		/// </param>
		protected void	Add(string Name, GetValue Getter)
		{
			if (Getter==null)
				throw new Exception("Bad parameter.");
			
			NamedObject	NO=new NamedObject();
			
			NO.Getter=Getter;
			
			Objects.Add(Name, NO);
		}
		
		/// <summary>
		/// Serialize Unserialize héritées de IAGPSerializable
		/// </summary>
		public Int32 Serialize(Byte[] Buffer, Int32 Index)
		{
			Int32	Size=new SerializableShort(Objects.Count).Serialize(Buffer, Index);
			
			foreach (KeyValuePair<String,NamedObject> Object in Objects)
			{
				Size+=new SerializableString(Object.Key).Serialize(Buffer, Index+Size);
				Size+=new SerializableInteger(Object.Value.Value.GetObjectSize()).Serialize(Buffer, Index+Size);
				Size+=Object.Value.Value.Serialize(Buffer, Index+Size);
			}
			return Size;
		}
		
		public Int32 Unserialize(Byte[] Buffer, Int32 Index)
		{
			SerializableShort	Count=new SerializableShort();
			Int32	Size=Count.Unserialize(Buffer, Index);
			
			for (int c=0; c<(Int16)Count; ++c)
			{
				SerializableString		Name=new SerializableString();
				SerializableInteger		MemberSize=new SerializableInteger();

				Size+=Name.Unserialize(Buffer, Index+Size);
				Size+=MemberSize.Unserialize(Buffer, Index+Size);
				
				// Le membre ne lit que sa taille enregistrée : un buffer lirait sinon les membres suivants
				if (Objects.ContainsKey(Name))
					Size+=Objects[Name].Value.Unserialize(Buffer.AsSpan(Index+Size, MemberSize).ToArray(), 0);
				else
					Size+=MemberSize;
			}
			return	Size;
		}

		public Int32 GetObjectSize()
		{
			Int32	Size=new SerializableShort(Objects.Count).GetObjectSize();

			foreach (KeyValuePair<String,NamedObject> Object in Objects)
				Size+=new SerializableString(Object.Key).GetObjectSize()+new SerializableInteger(0).GetObjectSize()+Object.Value.Value.GetObjectSize();
			return	Size;
		}
	}
}
