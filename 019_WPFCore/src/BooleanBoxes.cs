/*
 * Box returns one shared boxed object per boolean value instead of boxing anew on each call.
 */
using System.Windows;
namespace WELTETIX.WPFCore
{
	public static class BooleanBoxes
	{
		internal static object Box(bool value)
		{
			if (value)
				return TrueBox;
			return FalseBox;
		}
		
		internal static object TrueBox = true;
		internal static object FalseBox = false;
	}
}
