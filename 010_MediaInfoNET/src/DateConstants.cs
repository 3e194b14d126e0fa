/*
 * Defines the sentinel 1753-01-01; dates at or before it count as unknown.
 */
using System;

namespace WELTETIX.BaseMedia
{
	public class DateConstants
	{
        public static readonly DateTime UnknownDate = new DateTime(1753, 1, 1);
	}
}
