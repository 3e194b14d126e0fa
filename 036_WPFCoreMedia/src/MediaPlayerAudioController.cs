/*
 * Keeps one process-wide volume and mute state, optionally loaded from and saved to an ISettings
 * store, and tracks which player owns the audio. Initialize reads the stored values, and each
 * setter writes back only when the value actually changes. OnActivate mutes the previously active
 * player and pushes the stored volume and mute onto the new one.
 */
using System;
using WELTETIX.Misc.Util;

namespace WELTETIX.WPFCoreMedia
{
    public class MediaPlayerAudioController
    {
	    private static MediaPlayerAudioController s_Global = null;
	    public static MediaPlayerAudioController Global
	    {
            get
            {
        	    if(s_Global == null)
        		    s_Global = new MediaPlayerAudioController();
        	    return s_Global;
            }
	    }
	    private IMediaPlayer m_ActivePlayer = null;
	    /// <summary>
	    /// Used when no settings are given or the store has no value.
	    /// </summary>
	    private double m_Volume = 0.5;
	    private bool m_IsMuted = false;
	    private ISettings m_Settings = null;
	
	    public void Initialize(ISettings settings)
	    {
		    // s_Initialized is static, so only the first Initialize call in the process has any
		    // effect. Settings passed to later calls are ignored.
		    if(!s_Initialized)
		    {
			    s_Initialized = true;
			    m_Settings = settings;
			    if(m_Settings != null)
			    {
				    m_IsMuted = m_Settings.Get("MediaPlayer.IsMuted", false);
				    m_Volume = m_Settings.Get("MediaPlayer.Volume", 0.5);
			    }
		    }
	    }
	
        private static Boolean s_Initialized = false;
	
	    public Boolean IsActive(IMediaPlayer player)
	    {
		    return m_ActivePlayer == player;
	    }
	
	    public IMediaPlayer ActivePlayer
	    {
            get
            {
    		    return m_ActivePlayer;
    	    }
	    }
	
	    public Boolean IsMuted
	    {
            get
            {
    		    return m_IsMuted;
    	    }
            set
            {
    		    if(m_IsMuted != value)
    		    {
    			    m_IsMuted = value;
    			    if(m_Settings != null)
    				    m_Settings.Set("MediaPlayer.IsMuted", m_IsMuted);
    		    }
    	    }
	    }

	    public double Volume
	    {
            get
            {
    		    return m_Volume;
    	    }
            set
            {
    		    // Changing the volume here only stores it. A player receives the new value at its
    		    // next OnActivate.
    		    if(m_Volume != value)
    		    {
    			    m_Volume = value;
    			    if(m_Settings != null)
    				    m_Settings.Set("MediaPlayer.Volume", m_Volume);
    		    }
            }
	    }
    	
	    public void OnActivate(IMediaPlayer player)
	    {
		    if(player != m_ActivePlayer)
		    {	
			    IMediaPlayer activePlayer = m_ActivePlayer;
			    // The field is cleared before the old player is muted, so IsActive reports false
			    // for it while it is being muted.
			    m_ActivePlayer = null;
			    if(activePlayer != null)
				    activePlayer.IsMuted = true;
    			
			    // Passing null mutes the previous player and leaves no player active.
			    if(player != null)
			    {
				    player.Volume = m_Volume;
				    player.IsMuted = m_IsMuted;
			    }
    			
			    m_ActivePlayer = player;
		    }
	    }
    }
}
