/*
 * Game data giving a mini game's name and path; loading runs no checks.
 */
using PelvarelLib.GameData;
using ProtoBuf;

namespace Domain
{
	[ProtoContract]
	public class TownMiniGameData : IGameTableData<int>
	{
		public static TownMiniGameDataTable Table;

		[ProtoMember(1)]
		public int Id { get; set; }

		[ProtoMember(2)]
		public string Name { get; set; }

		[ProtoMember(3)]
		public string Path { get; set; }

		public void Loaded()
		{
		}
	}
}
