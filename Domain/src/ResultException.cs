/*
 * Exception that carries only a result code and is serializable by protobuf; its text form is that
 * code between exclamation marks.
 */
using ProtoBuf;
using System;
using TypeAlias;

namespace Domain
{
	[ProtoContract]
	[TypeAlias]
	public class ResultException : Exception
	{
		[ProtoMember(1)]
		public ResultCode ResultCode;

		public ResultException() : base() { }
		public ResultException(ResultCode resultCode) : base()
		{
			ResultCode = resultCode;
		}

		public override string ToString()
		{
			return string.Format("!{0}!", ResultCode);
		}
	}
}
