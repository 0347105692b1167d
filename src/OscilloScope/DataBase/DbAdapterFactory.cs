/*
 * Chooses an IDbAdapter for a sample mode or a file extension and lists the file-dialog patterns
 * each mode may use. An extension it does not know gets the shared no-op adapter None.
 */
using System.Collections.Generic;
using CyleMex.OscilloScope.Model;

namespace CyleMex.OscilloScope.DataBase
{
    public static class DbAdapterFactory
    {
        /// <summary>
        /// Load returns an empty DbModel and Save writes nothing.
        /// </summary>
        private class NullDbAdapter : IDbAdapter
        {
            public string Path { get; set; }

            public string Description
            {
                get { return string.Empty; }
            }

            public string Extension
            {
                get { return string.Empty; }
            }

            public string ConnectString { get; set; }

            public string LanguagePostfix { get; set; }

            public DbModel Load()
            {
                return new DbModel();
            }

            public void Save(DbModel db)
            {
            }
        }

        /// <summary>
        /// One instance is shared, so a Path or ConnectString set through one holder is seen by all
        /// holders.
        /// </summary>
        public static IDbAdapter None = new NullDbAdapter();

        /// <summary>
        /// Single-frame and low-precision multi-frame data go to CSV; every other mode, including
        /// MultipleFrameWithHighPrecision, gets the binary adapter.
        /// </summary>
        public static IDbAdapter Create(SampleMode mode)
        {
            if (mode == SampleMode.SingleFrameWithHighPrecision ||
                mode == SampleMode.MultipleFrameWithLowPrecision)
            {
                return new CommonDbAdapter();
            }

            return new BinaryDbAdapter();
        }

        public static IDbAdapter Create(string fileType)
        {
            // The extension is compared case-insensitively and without a dot, so "CSV" picks
            // CommonDbAdapter while ".csv" falls through to None. A null fileType throws
            // NullReferenceException.
            if (fileType.ToLower() == "csv")
            {
                return new CommonDbAdapter();
            }
            else if (fileType.ToLower() == "msmcsf")
            {
                return new BinaryDbAdapter();
            }

            return None;
        }

        /// <summary>
        /// Admin users may also pick CSV for high-precision multi-frame data, and modes not listed
        /// get an empty list.
        /// </summary>
        public static IEnumerable<string> GetFileTypes(SampleMode mode, User user)
        {
            var fileTypes = new List<string>();
            switch (mode)
            {
                case SampleMode.SingleFrameWithHighPrecision:
                case SampleMode.MultipleFrameWithLowPrecision:
                    fileTypes.Add("*.csv");
                    break;
                case SampleMode.MultipleFrameWithHighPrecision:
                    fileTypes.Add("*.msmcsf");
                    if (user == User.Admin)
                    {
                        fileTypes.Add("*.csv");
                    }

                    break;
            }

            return fileTypes;
        }

        /// <summary>
        /// Returns every pattern, whatever the mode or user.
        /// </summary>
        public static IEnumerable<string> GetFileTypes()
        {
            return new List<string>()
            {
                "*.csv",
                "*.msmcsf",
            };
        }
    }
}
