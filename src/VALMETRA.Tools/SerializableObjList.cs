using System;
using System.Collections.Generic;

namespace VALMETRA.Tools
{
	/// <summary>
	/// Classe representant une liste de objects serialisables
	/// </summary>
	/// <remarks>
	/// Les objets ne doivant pas changer de type une fois assignés a la liste
	/// </remarks>
	public class	SerializableObjList : IAGPSerializable
	{
		/// <summary>
		/// Getter rather than reference, so a field reassigned after Add is still serialized.
		/// </summary>
		protected delegate IAGPSerializable GetValue();
	
		private	List<GetValue>	Objects;
		
		public SerializableObjList()
		{
			Objects=new List<GetValue>();
		}
		
		/// <summary>
		/// Ajoute un objet a la liste des objects serialisables
		/// </summary>
		/// <param name="Getter">
		/// Un delegate retournant une reference de l'objet
		/// </param>
		protected void	Add(GetValue Getter)
		{
			Objects.Add(Getter);
		}

		public Int32 Serialize(Byte[] Buffer, Int32 Index)
		{
			Int32	ObjSize=0;
			// Writes in Add order, each object starting where the previous ended.
			Objects.ForEach(x=>{ObjSize+=x().Serialize(Buffer, Index+ObjSize);});
			return ObjSize;
		}

		public Int32 Unserialize(Byte[] Buffer, Int32 Index)
		{
			Int32	ObjSize=0;
			// Reads must match Serialize's order and sizes, or offsets drift.
			Objects.ForEach(x=>{ObjSize+=x().Unserialize(Buffer, Index+ObjSize);});
			return ObjSize;
		}

		public Int32 GetObjectSize()
		{
			Int32	ObjSize=0;
			// Sizes 4 and 8 give 12; empty list gives 0.
			Objects.ForEach(x=>ObjSize+=x().GetObjectSize());
			return ObjSize;
		}
	}
}
