/*
 * Groups a stream timestamp with its local and UTC times.
 */
using System;

namespace RenvoLin
{
	public class H264TimeStamp
	{
		public Int64 TimeStamp;
		public Int64 LocalTime;
		public Int64 UTCTime;
	}
}
