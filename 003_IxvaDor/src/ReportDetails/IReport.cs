using System;

namespace FSSupportDataCollector.ReportDetails
{
    /// <summary>
    /// The support report: a folder of files describing the system, zipped and uploaded later.
    /// </summary>
    public interface IReport
    {
        /// <summary>The report folder, set by <see cref="Initialize"/>.</summary>
        string ReportPath { get; }

        /// <summary>Makes the report folder.</summary>
        void Initialize();

        /// <summary>Writes the report's files, reporting progress from 0 to 100.</summary>
        void Generate(IProgress<int> progress);

        /// <summary>Writes the upload error into the report.</summary>
        void WriteUploadErrorFile(string errorMessage);
    }
}
