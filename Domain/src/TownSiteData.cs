/*
 * Game data for a town site: its name, icons for the active and inactive states, and a list of
 * buff data ids; loading checks nothing.
 */
using PelvarelLib.GameData;
using ProtoBuf;
using System.Collections.Generic;

namespace Domain
{
	[ProtoContract]
	public class TownSiteData : IGameTableData<int>
	{
		public static TownSiteDataTable Table;

		[ProtoMember(1)]
		public int Id { get; set; }

		[ProtoMember(2)]
		public string Name { get; set; }

		[ProtoMember(3)]
		public string ActiveIconPath { get; set; }

		[ProtoMember(4)]
		public string InactiveIconPath { get; set; }

		[ProtoMember(5)]
		public List<int> BuffDataIdList { get; set; }

		public void Loaded()
		{

		}
	}
}
