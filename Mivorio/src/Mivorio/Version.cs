/*
 * Version records that are parsed from and printed as dotted strings. PackageVersion holds
 * platform, branch version and build number, and Version appends a resource version. Comparisons
 * order by branch version, then by build number, and ignore platform. Version.TryParse splits at
 * the last dot, so "a.b.c.d" becomes package "a.b.c" and resource "d". On bad input both parsers
 * return null instead of throwing.
 */
namespace Mivorio
{
	public class PackageVersion
	{
		public short Platform;
		public int BranchVersion;
		public int BuildNumber;

		public bool IsLocal { get { return ((BuildPlatform)Platform).IsLocal(); } }

		/// <summary>
		/// Platform is not compared, so packages for different platforms with equal branch and
		/// build numbers count as the same.
		/// </summary>
		public bool IsSame(PackageVersion v)
		{
			return BranchVersion == v.BranchVersion
				&& BuildNumber == v.BuildNumber;
		}

		public bool IsLess(PackageVersion v)
		{
			return BranchVersion < v.BranchVersion
				|| (BranchVersion == v.BranchVersion && BuildNumber < v.BuildNumber);
		}

		public bool IsGreater(PackageVersion v)
		{
			return BranchVersion > v.BranchVersion
				|| (BranchVersion == v.BranchVersion && BuildNumber > v.BuildNumber);
		}

		public override string ToString()
		{
			return string.Format("{0}.{1}.{2}", Platform, BranchVersion, BuildNumber);
		}

		public static PackageVersion TryParse(string arg)
		{
			if(string.IsNullOrEmpty(arg))
				return null;

			// Exactly three parts are required; an empty part, as in "1..2", fails number parsing
			// and yields null.
			var parts = arg.Split(new string[]{"."}, System.StringSplitOptions.None);
			if(parts.Length != 3)
				return null;

			short platform;
			int branchVersion;
			int buildNumber;
			if(short.TryParse(parts[0].Trim(), out platform)
			   && int.TryParse(parts[1].Trim(), out branchVersion)
			   && int.TryParse(parts[2].Trim(), out buildNumber))
			{
				return new PackageVersion
				{
					Platform = platform,
					BranchVersion = branchVersion,
					BuildNumber = buildNumber,
				};
			}

			return null;
		}
	}

	public class Version
	{
		public int ResourceVersion;
		public PackageVersion PackageVersion = new PackageVersion();

		public bool IsLocal { get { return PackageVersion.IsLocal; } }

		public bool IsSame(Version version)
		{
			return PackageVersion.IsSame(version.PackageVersion) && (ResourceVersion == version.ResourceVersion);
		}

		public override string ToString()
		{
			return PackageVersion.ToString() + "." + ResourceVersion.ToString();
		}

		public static Version TryParse(string arg)
		{
			if(string.IsNullOrEmpty(arg))
				return null;

			int n = arg.LastIndexOf('.');
			if(n < 0)
				return null;

			string strPackageVersion = arg.Substring(0, n);
			string strResourceVersion = arg.Substring(n+1);

			var packageVersion = Mivorio.PackageVersion.TryParse(strPackageVersion);
			if(packageVersion == null)
				return null;

			int resourceVersion;
			if(!int.TryParse(strResourceVersion, out resourceVersion))
				return null;

			return new Version{ PackageVersion = packageVersion, ResourceVersion = resourceVersion };
		}

		public static Version Current = new Version();
	}
}
