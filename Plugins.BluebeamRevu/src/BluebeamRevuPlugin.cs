using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Logging;
using CyveTor;
using CyveTor.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using CyveTor.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking;

namespace Plugins.BluebeamRevu
{
    public class BluebeamRevuPluginServiceConfigurator : IServiceConfigurator
    {
        public void ConfigureServices(IServiceCollection services)
        {
            services.AddSingleton<IDocumentRetreiver, BluebeamRevuRetriever>();
        }
    }

    [DocumentRetreiver(DocumentCacheOption = DocumentCacheOption.Cache)]
    public class BluebeamRevuRetriever : DocumentRetreiverBase
    {
        protected override bool CheckForProcess(ApplicationInfo application)
        {
            var processName = application.ProcessName;

            if (processName == null)
            {
                return false;
            }

            return processName.IsAnyOfIgnoringCase("Revu", "Revu64");
        }

        protected override DocumentInfo GetDocumentInfo(ApplicationInfo application)
        {
            if (application.ProductMajorPart == null)
            {
                return null;
            }

            try
            {
                var patternTitle = GetProjectOrDocumentFromTitle(application.WindowTitle);
                if (patternTitle == null)
                {
                    return null;
                }

                GetRecordsForVersion(application.ProductMajorPart.Value);
                var dataRecord = _cachedRecords
                                .GetValueOrDefault(application.ProductMajorPart.Value)
                                ?.GetValueOrDefault(patternTitle.TrimEnd('*'));

                if (dataRecord == null)
                {
                    ApplicationLog.WriteInfo($"Can't find record that corresponds to {patternTitle}. Check markups of your project to collect documents.");
                    return null;
                }

                return DataRecordToDocumentInfo(dataRecord);
            }
            catch (Exception ex)
            {
                ApplicationLog.WriteError(ex);
            }

            return null;
        }

        private readonly Dictionary<int, DateTime> _cacheUpdateTimes = new Dictionary<int, DateTime>();
        private readonly Dictionary<int, IReadOnlyDictionary<string, DocumentEntry>> _cachedRecords = new Dictionary<int, IReadOnlyDictionary<string, DocumentEntry>>();

        private string GetProjectOrDocumentFromTitle(string title)
        {
            if (string.IsNullOrEmpty(title))
            {
                return null;
            }

            var firstAttempt = GetValue("/" + @"\s*(.*?)\z", title);

            return firstAttempt ?? GetValue(@"\*" + @"\[" + @"(.*?)\]", title);
        }

        private void GetRecordsForVersion(int productMajor)
        {
            var file = new FileInfo(GetPathToCacheProjectNames(productMajor));

            if (!file.Exists)
            {
                if (!_cachedRecords.ContainsKey(productMajor))
                {
                    ApplicationLog.WriteError($"Cache file on the path {file.FullName} doesn't exist", Array.Empty<object>());
                    _cachedRecords.Add(productMajor, ReadOnlyDictionary<string, DocumentEntry>.Empty);
                }

                return;
            }

            if (_cachedRecords.GetValueOrDefault(productMajor) != null &&
                file.LastWriteTimeUtc == _cacheUpdateTimes.GetValueOrDefault(productMajor))
            {
                return;
            }

            _cachedRecords[productMajor] = GetAllDataRecords(file)
                                            .Select(dr => new { filename = Path.GetFileNameWithoutExtension(dr.FileName), dr })
                                            .GroupBy(obj => obj.filename)
                                            .Select(group => group.OrderByDescending(obj => obj.dr.LastWriteTime).First())
                                            .ToDictionary(obj => obj.filename, obj => obj.dr);

            _cacheUpdateTimes[productMajor] = file.LastWriteTimeUtc;
        }

        private DocumentEntry[] GetAllDataRecords(FileInfo file)
        {
            try
            {
                using var fs = file.OpenRead();
                using var reader = new BinaryReader(fs, Encoding.UTF8);
                return DocumentFileReader.ReadEntries(reader);
            }
            catch (Exception ex)
            {
                ApplicationLog.WriteError("Exception while reading records from the file " + file.FullName + ": {0}", new object[] { ex });
                return Array.Empty<DocumentEntry>();
            }
        }

        private static string GetValue(string pattern, string str)
        {
            Match match;

            try
            {
                match = Regex.Match(str, pattern);
            }
            catch (Exception ex)
            {
                ApplicationLog.WriteError(ex);
                return null;
            }

            if (!match.Success || match.Groups.Count < 2)
            {
                return null;
            }

            return match.Groups.Cast<Group>().Skip(1).Select(g => g.ToString().Trim()).FirstOrDefault();
        }

        private DocumentInfo DataRecordToDocumentInfo(DocumentEntry dr)
        {
            return new DocumentInfo
            {
                DocumentGroupName = dr.FileName,
                DocumentName = Path.Combine(dr.Folder, dr.FileName),
                DocumentType = "Bluebeam Revu Project",
            };
        }

        private string GetPathToCacheProjectNames(int productMajor)
        {
            string localApplicationData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

            return Path.Combine(Path.Combine(localApplicationData, $"Revu-cProject-v{productMajor}"), "projectindex.dat");
        }
    }
}
