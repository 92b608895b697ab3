using System;
using ProtoBuf;
using TrackableData;

namespace Domain
{
	/// <summary>
	/// Proto field numbers identify saved data, so never renumber or reuse them.
	/// </summary>
	[ProtoContract]
	public class UcTownRoute
	{
		[ProtoMember(1)]
		public Int32 TownDataId { get; set;}
	}	// End of UcTownRoute
}	// End of namespace Domain
