namespace NetPerf.Common.Configuration
{
    /// <summary>
    /// A configuration that saves itself to its file.
    /// </summary>
    public interface IConfig
    {
        #region Properties

        /// <summary>
        /// This is where the configuration is stored, and HasFileLocation tells whether there is
        /// such a place.
        /// </summary>
        FilePath FileLocation { get; }

        bool HasFileLocation { get; }

        int Version { get; }

        #endregion

        #region Saving

        ErrorTuple Save();

        ErrorTuple Save(FilePath pathToSave);

        #endregion
    }
}
