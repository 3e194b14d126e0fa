/*
 * Holds the fixed description of one licensable feature: its Pixie.FeatureIDs value, names, three
 * key strings, and the feature file, its version and a patch file to download. Every value comes
 * from the constructor, and only DownloadPatchFile and FeatureFileVersion can change afterwards.
 */
namespace WELTETIX.TV.Licensing
{
    internal class FeatureInfo
    {
        #region Constructors

        /// <summary>
        /// fileVersion comes before patchFile in the parameter list, so positional callers must
        /// keep that order. Both are stored exactly as given, so passing null replaces the
        /// empty-string default.
        /// </summary>
        public FeatureInfo(Pixie.FeatureIDs featureId, string serialName, string alias, string name,
            string permanentKey, string expireKey, string demoKey, string featureFile, string fileVersion, string patchFile)
        {
            this.FeatureId = featureId;
            this.SerialName = serialName;
            this.Alias = alias;
            this.Name = name;
            this.PermanentKey = permanentKey;
            this.ExpireKey = expireKey;
            this.DemoKey = demoKey;
            this.FeatureFile = featureFile;
            this.DownloadPatchFile = patchFile;
            this.FeatureFileVersion = fileVersion;
        }

        #endregion

        #region Public virtual properties

        public Pixie.FeatureIDs FeatureId { get; private set; }

        public string SerialName { get; private set; }

        public string Alias { get; private set; }

        public string Name { get; private set; }

        public string PermanentKey { get; private set; }

        public string ExpireKey { get; private set; }

        public string DemoKey { get; private set; }

        public string FeatureFile { get; private set; }

        private string _patchfile = string.Empty;
        public string DownloadPatchFile
        {
            get { return _patchfile; }
            set { _patchfile = value; }
        }

        private string _fileVersion = string.Empty;
        public string FeatureFileVersion
        {
            get { return _fileVersion; }
            set { _fileVersion = value; }
        }

        #endregion
    }
}
