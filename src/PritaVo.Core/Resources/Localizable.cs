namespace PritaVo.Core.Resources {
    using System.Resources;

    /// <summary>
    ///   A strongly-typed resource class for the texts of PritaVo.Core: component names and the
    ///   status texts the AutoLoaderServer sends by key.
    /// </summary>
    public class Localizable {

        private static ResourceManager resourceMan;

        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        public static ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new ResourceManager("PritaVo.Core.Resources.Localizable", typeof(Localizable).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to PritaVo could not read these files, so they were not copied: {0}.
        /// </summary>
        internal static string FILES_NOT_COPIED {
            get {
                return ResourceManager.GetString("FILES_NOT_COPIED");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to PritaVo could not read these folders and will not copy them: {0}.
        /// </summary>
        internal static string FOLDERS_NOT_READ {
            get {
                return ResourceManager.GetString("FOLDERS_NOT_READ");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to PritaVo.
        /// </summary>
        internal static string PRITAVO {
            get {
                return ResourceManager.GetString("PRITAVO");
            }
        }
    }
}
