/*
 * Holds the application settings folder, the user settings folder and the settings object handed
 * to the TV components. Both folders are created in the constructor if they do not exist yet.
 * After that, the three values are only read back through the interface properties.
 */
using System.IO;
using System.Windows;

namespace TvApp
{
    /// <summary>
    /// Supply a generalised interface for TV Center, Control Center and Setup wizard
    /// <seealso cref="WELTETIX.TV.IInitializationData"/>
    /// </summary>
    class ComponentConfig : WELTETIX.TV.IInitializationData
    {
        private string m_AppSettingsFolder;
        private string m_UserSettingsFolder;
        private WELTETIX.Misc.Util.ISettings m_Settings;
        
        public ComponentConfig(string appSettingsFolder, 
            string userSettingsFolder, 
            WELTETIX.Misc.Util.ISettings settings)
        {
            m_AppSettingsFolder = appSettingsFolder;
            if (!Directory.Exists(m_AppSettingsFolder))
            {
                // The application folder is created through FileHelper.CreateDirectoryFullControl.
                // The user folder below uses plain Directory.CreateDirectory instead.
                WELTETIX.Misc.IO.FileHelper.CreateDirectoryFullControl(m_AppSettingsFolder);
			}
			m_UserSettingsFolder = userSettingsFolder;
            if (!Directory.Exists(m_UserSettingsFolder))
            {
                Directory.CreateDirectory(m_UserSettingsFolder);
            }
            // The settings object is stored as given, without a null check.
            m_Settings = settings;
        }

        #region IInitializationData implementation
        ///<inheritdoc/>
        public string AppSettingsFolder
        {
            get
            {
                return m_AppSettingsFolder;
            }
        }

        ///<inheritdoc/>
        public string UserSettingsFolder
        {
            get
            {
                return m_UserSettingsFolder;
            }
        }
        
        ///<inheritdoc/>
        public WELTETIX.Misc.Util.ISettings Settings
        {
            get
            {
                return m_Settings;
            }
        }
        #endregion
    }
}
