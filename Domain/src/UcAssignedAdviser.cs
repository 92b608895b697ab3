using System;
using ProtoBuf;
using TrackableData;

namespace Domain
{
	/// <summary>
	/// Field numbers are part of the saved format; keep them stable.
	/// </summary>
	[ProtoContract]
	public class UcAssignedAdviser
	{
		[ProtoMember(1)]
		public Int32 PeopleDataId { get; set; }
	}	// End of UcAssignedAdviser
}	// End of namespace Domain
