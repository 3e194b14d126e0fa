/*
 * Input device object used to build FlickEventArgs; it reports no active source and no target.
 */
using System.Windows;
using System.Windows.Input;

namespace WELTETIX.WPFCore.MultiTouch
{
	class VirtualFlickDevice : InputDevice
	{
		public override PresentationSource ActiveSource
		{
			get { return null; }
		}

		public override IInputElement Target
		{
			get { return null; }
		}
	}
}
