/*
 * Turns a ResultCode into display text through StringBagHelper, building a #sb key with the
 * argument when one is supplied.
 */
using Domain;

namespace Mivorio
{
	public static class ResultCodeExtension
	{
		public static string ToMessage(this ResultCode code, string arg = null)
		{
			if (arg != null)
				return StringBagHelper.Translate(string.Format("#sb(ResultCode.{0})", code), arg);
			else
				return StringBagHelper.Translate(code);
		}
	}
}
