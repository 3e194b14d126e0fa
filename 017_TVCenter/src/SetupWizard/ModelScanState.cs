/*
 * Setup wizard scan states: idle, scanning or done.
 */
namespace TvApp.SetupWizard
{
	public enum ModelScanState
	{
		Idle,
		Scanning,
		Done
	}
}
