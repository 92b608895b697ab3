using System;
using ProtoBuf;
using TrackableData;

namespace Domain
{
	/// <summary>
	/// Proto field numbers identify saved data, so never renumber or reuse them.
	/// </summary>
	[ProtoContract]
	public class UcTownStat
	{
		[ProtoMember(1)]
		public Int32 PlayCount {get; set;}
	}	// End of UcTownStat
}	// End of namespace Domain
