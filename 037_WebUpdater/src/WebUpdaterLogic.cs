/*
 * Declares a parameterless callback type that answers yes or no.
 */
using System.Windows.Forms;
using WELTETIX.Misc.Windows;

namespace WebUpdater
{
	public delegate bool CanProceedHandler();

}
