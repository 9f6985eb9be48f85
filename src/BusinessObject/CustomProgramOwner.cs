/*
 * Anything that owns custom programs. A program added to CustomPrograms is given this owner, which
 * Persist(CustomProgram) needs for the program row's fldOwnerId.
 */
using System;
using System.Collections.ObjectModel;

namespace BusinessObject
{
	public class CustomProgramOwner
	{
		public CustomProgramOwner(int id)
		{
			Id = id;
			CustomPrograms = new CustomProgramList(this);
		}

		/// <summary>
		/// 0 until the owner is stored.
		/// </summary>
		public int Id { get; set; }
		public Collection<CustomProgram.CustomProgram> CustomPrograms { get; private set; }

		/// <summary>
		/// Sets the owner of each program as it is added.
		/// </summary>
		private class CustomProgramList : Collection<CustomProgram.CustomProgram>
		{
			private readonly CustomProgramOwner _owner;

			public CustomProgramList(CustomProgramOwner owner)
			{
				_owner = owner;
			}

			protected override void InsertItem(int index, CustomProgram.CustomProgram item)
			{
				item.Owner = _owner;
				base.InsertItem(index, item);
			}

			protected override void SetItem(int index, CustomProgram.CustomProgram item)
			{
				item.Owner = _owner;
				base.SetItem(index, item);
			}
		}
	}
}
