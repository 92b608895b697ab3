using System;
using ProtoBuf;
using TrackableData;

namespace Domain
{
	/// <summary>
	/// Proto field numbers identify saved data, so never renumber or reuse them.
	/// </summary>
	[ProtoContract]
	public class UcPlaySite
    {
		[ProtoMember(1)]
		public Int32 DataId { get; set; }

		[ProtoMember(2)]
		public Int32 BuffId { get; set; }

		[ProtoMember(3)]
		public Boolean IsUnlocked { get; set; }

		/// <summary>
		/// Field-by-field copy; a new member must be added here too or clones lose it.
		/// </summary>
		public UcPlaySite Clone()
		{
			return new UcPlaySite
				{
				DataId = this.DataId,
				BuffId = this.BuffId,
				IsUnlocked = this.IsUnlocked,
			};
		}	// End of Clone()
	}	// End of UcPlaySite
}	// End of namespace Domain
