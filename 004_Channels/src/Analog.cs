/*
 * Lets a caller adjust brightness, contrast, saturation, hue and audio for a capture source
 * through IAnalogInput. Each video property converts between a caller-facing scale and the raw
 * device value, and reaches the device's parameters only while the owning object's capturer runs.
 * Apply hands every parameter wrapper the device parameter set, or null when no capturer runs.
 * Audio input listing and selection are forwarded to the owning object as a PvrChannelObj, and the
 * record level goes to the current input's current audio source.
 */
using WELTETIX.TV.PvrManager;
using Interop_TaldeVel = Interop.TaldeVel;

namespace WELTETIX.TV.PvrManager
	{
	class AnalogInput : IAnalogInput
		{
								private	PvrMgrObj						m_PvrMgrObj;
								private	PvrParam<int>				m_Brightness = new PvrParam<int>( "Video.Brightness" );
								private	PvrParam<int>				m_Contrast = new PvrParam<int>( "Video.Contrast" );
								private	PvrParam<int>				m_Saturation = new PvrParam<int>( "Video.Saturation" );
								private	PvrParam<int>				m_Hue = new PvrParam<int>( "Video.Hue" );

								internal AnalogInput( PvrMgrObj a_Obj ) { m_PvrMgrObj = a_Obj; }

								internal void	Apply()
									{
									Interop_TaldeVel.IController l_Ctrl = paramController;
									Interop_TaldeVel.IParameters l_Params = l_Ctrl == null ? null : l_Ctrl.Parameters;
									m_Brightness.InitialApply( l_Params );
									m_Contrast.	InitialApply( l_Params );
									m_Hue.			InitialApply( l_Params );
									m_Saturation.InitialApply( l_Params );
									}

		/// <summary>
		/// Yields the capturer's source only while capture is running and a Pvr exists, and null
		/// otherwise. Setters test it and drop the write when it is null, while getters still pass
		/// the null on to Get.
		/// </summary>
		private							Interop_TaldeVel.IController		paramController
																					{
																					get
																						{
																						if ( m_PvrMgrObj.IsCapturerRunning && m_PvrMgrObj.Pvr != null )
																							return m_PvrMgrObj.Pvr.Capturer.Source;
																						else
																							return null;
																						}
																					}

		public							int				Brightness
																					{
																					// Device value is value * 200 - 10000, so 0 maps to
																					// -10000, 50 to 0 and 100 to 10000. The getter
																					// reverses this with integer division, so a raw 150
																					// reads back as 10150 / 200 = 50.
																					get { return ( m_Brightness.Get( paramController )+10000 ) / 200; }
																					set { if ( paramController != null ) m_Brightness.Set( paramController, ( value * 200 )-10000 ); }
																					}

		public							int				Contrast
																					{
																					// Scale factor of 100 in both directions, so 50 is
																					// stored as 5000, and a raw 5099 reads back as 50.
																					get { return m_Contrast.Get( paramController ) / 100; }
																					set { if ( paramController != null ) m_Contrast.Set( paramController, value * 100 ); }
																					}

		public							int				Saturation
																					{
																					get { return m_Saturation.Get( paramController ) / 100; }
																					set { if ( paramController != null ) m_Saturation.Set( paramController, value * 100 ); }
																					}

		public							int				Hue
																					{
																					get
																						{
																						// Device value is value * 3600 - 18000, so 0 maps to
																						// -18000, 5 to 0 and 10 to 18000. The getter adds
																						// the offset back before dividing.
																						return ( m_Hue.Get( paramController ) + 18000 ) / 3600;
																						}
																					set
																						{
																						if ( paramController != null )
																							{
																							m_Hue.Set( paramController, ( value * 3600 ) - 18000 );
																							}
																						}
																					}

		public							string[]	AudioInputs
																						{
																						// The owning object must be a PvrChannelObj for the
																						// audio members to work.
																						get { return ( m_PvrMgrObj as PvrChannelObj ).AudioInputs; }
																						}

		public							string		AudioInput
																						{
																						get { return ( m_PvrMgrObj as PvrChannelObj ).AudioInput; }
																						set { ( m_PvrMgrObj as PvrChannelObj ).AudioInput = value; }
																						}

		public							int			AudioLevel
																						{
																						get
																							{
																							Interop_TaldeVel.IInput l_Input = m_PvrMgrObj.Source.CurrentInput;
																							if ( l_Input != null )
																								{
																								Interop_TaldeVel.IAudioSource l_AudioSrc = l_Input.CurrentAudioSource;
																								if ( l_AudioSrc != null )
																									return l_AudioSrc.RecordLevel;
																								}
																							// -1 stands for no current input or no current audio
																							// source; in that case the setter does nothing.
																							return -1;
																							}
																						set
																							{
																							Interop_TaldeVel.IInput l_Input = m_PvrMgrObj.Source.CurrentInput;
																							if ( l_Input != null )
																								{
																								Interop_TaldeVel.IAudioSource l_AudioSrc = l_Input.CurrentAudioSource;
																								if ( l_AudioSrc != null )
																									l_AudioSrc.RecordLevel = value;
																								}
																							}
																						}
		}
	} // namespace WELTETIX.TV.PvrManager
