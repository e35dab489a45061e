/*
 * Base for configuration objects that save themselves to disk. The parameterless Save rejects a
 * missing or relative FileLocation, then hands the stored path to Save(FilePath). That overload
 * calls BeforeSave, passes the object to ConfigSerializer.Serialize and then calls AfterSave, all
 * inside ExceptionHelper.WrapFileOperation.
 */
using System;
using System.Xml.Serialization;

namespace NetPerf.Common.Configuration
{
    [Obsolete("not supporting config serialization at this time")]
    public abstract class AbstractConfig : IConfig
    {
        #region Constructors

        protected AbstractConfig()
        {
        }

        #endregion

        #region Properties

        public FilePath FileLocation { get; internal set; }

        public bool HasFileLocation { get { return FileLocation != null; } }

        [XmlAttribute("version")]
        public int Version { get; protected set; }

        #endregion

        #region Saving and Loading

        public ErrorTuple Save()
        {
            // A null location is rejected first, so IsRelative below is never read on a null path.
            if(!HasFileLocation)
                return new ErrorTuple("Cannot save the config file without a filesystem path.");

            if (FileLocation.IsRelative)
                return new ErrorTuple("Cannot save the config file with a relative filesystem path.");

            return Save(FileLocation);
        }

        /// <summary>
        /// Subclasses hook in through the two virtuals; AfterSave is reached only if Serialize
        /// returns without throwing.
        /// </summary>
        public ErrorTuple Save(FilePath pathToSave)
        {
            return ExceptionHelper.WrapFileOperation(() =>
                {
                    BeforeSave(pathToSave);

                    ConfigSerializer.Serialize(this, pathToSave);

                    AfterSave();
                });
        }

        protected virtual void BeforeSave(FilePath savePath)
        {
        }

        protected virtual void AfterSave()
        {
        }

        #endregion
    }
}
