using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Logging;
using CyveTor.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Plugins.CustomTitle
{
    [DocumentRetreiver(
        DocumentCacheOption = DocumentCacheOption.DiscardDocumentInfo,
        CallOrder = 11)]
    public class CustomTitleRetreiver: IDocumentRetreiver, IDisposable
    {
        private readonly object lockObject = new object();

        private readonly string commonRulesDir;
        private readonly string localRulesDir;
        private readonly JumpListRecentFileRetriever jumpListRecentFileRetriever;
        private readonly RecentFileCache recentFileCache;

        private CustomTitleFileWatcher fileWatcher;
        private string localRulesFilePath;
        private string commonRulesFilePath;
        private TitleRule[] rules;

        private string LocalRulesFilePath
        {
            get
            {
                if (localRulesFilePath == null)
                {
                    localRulesFilePath = GetLocalRulesFilePath();
                    InitFileWatcher();
                }
                return localRulesFilePath;
            }
        }

        private string CommonRulesFilePath
        {
            get
            {
                return commonRulesFilePath ?? (commonRulesFilePath = GetCommonRulesFilePath());
            }
        }

        private TitleRule[] Rules
        {
            get
            {
                return rules ?? (rules = ReadRules(LocalRulesFilePath).Union(ReadRules(CommonRulesFilePath)).ToArray());
            }
        }

        public string GetCommonRulesFilePath()
        {
            return Path.Combine(commonRulesDir, CustomTitlePlugin.KCommonRulesFileName);
        }

        public string GetLocalRulesFilePath()
        {
            return Path.Combine(localRulesDir, CustomTitlePlugin.KRulesFileName);
        }

        public CustomTitleRetreiver(string commonRulesDir,
            string localRulesDir,
            JumpListRecentFileRetriever jumpListRecentFileRetriever)
        {
            this.commonRulesDir = commonRulesDir;
            this.localRulesDir = localRulesDir;
            this.jumpListRecentFileRetriever = jumpListRecentFileRetriever;
            recentFileCache = new RecentFileCache();
        }

        public DocumentInfo GetDocument(ApplicationInfo application)
        {
            lock(lockObject)
            {
                if (Rules == null)
                {
                    return null;
                }

                var foundDocument = recentFileCache.GetOrClearFromCache(application);

                if (foundDocument != null)
                {
                    return foundDocument;
                }

                foreach (var rule in Rules.Where(r => string.Equals(application.ProcessName, r.ProcessName, StringComparison.OrdinalIgnoreCase)))
                {
                    var groupName = string.Empty;
                    var documentName = string.Empty;

                    if (rule.GroupReplacement != null)
                    {
                        if (!TryCreateTitlePart(application.WindowTitle, rule.GroupPattern, rule.GroupReplacement, out string replacedGroup))
                        {
                            continue;
                        }
                        groupName = replacedGroup;
                    }
                    else
                    {
                        var groupMatch = Regex.Match(application.WindowTitle, rule.GroupPattern);
                        if (groupMatch.Success && groupMatch.Groups.Count >= 2)
                        {
                            for(int i = 1; i < groupMatch.Groups.Count; i++)
                            {
                                groupName = groupMatch.Groups[i].ToString().Trim();
                                if (!string.IsNullOrEmpty(groupName))
                                {
                                    break;
                                }
                            }
                        }
                    }

                    if (rule.NamePattern != null)
                    {
                        if (rule.NameReplacement != null)
                        {
                            if (!TryCreateTitlePart(application.WindowTitle, rule.NamePattern, rule.NameReplacement, out string replacedName))
                            {
                                continue;
                            }
                            documentName = replacedName;
                        }
                        else
                        {
                            var nameMatch = Regex.Match(application.WindowTitle, rule.NamePattern);
                            if (nameMatch.Success && nameMatch.Groups.Count >= 2)
                            {
                                for (int i = 1; i < nameMatch.Groups.Count; i++)
                                {
                                    documentName = nameMatch.Groups[i].ToString().Trim();
                                    if (!string.IsNullOrEmpty(documentName))
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        documentName = groupName;
                    }

                    if (!string.IsNullOrEmpty(groupName))
                    {
                        if (jumpListRecentFileRetriever.IsEnabled)
                        {
                            var (path, jumpListFileRetryIsExceded) = jumpListRecentFileRetriever.GetRecentFilePathDocument(groupName, application.ProcessId.Value);
                            foundDocument = new DocumentInfo
                            {
                                DocumentGroupName = groupName,
                                DocumentName = path ?? documentName,
                                DocumentType = CustomTitlePlugin.KDocumentType,
                            };

                            if (jumpListFileRetryIsExceded)
                            {
                                if (path != null || recentFileCache.CheckJumpListFileRetryExceeded(true))
                                {
                                    recentFileCache.Cache(application, foundDocument);
                                }
                            }
                        }
                        else
                        {
                            foundDocument = new DocumentInfo
                            {
                                DocumentGroupName = groupName,
                                DocumentName = documentName,
                                DocumentType = CustomTitlePlugin.KDocumentType,
                            };

                            recentFileCache.Cache(application, foundDocument);
                        }
                        return foundDocument;
                    }
                }
                return null;
            }
        }

        private bool TryCreateTitlePart(string input, string rule, string newValueRule, out string createdTitlePart)
        {
            var count = 0;
            createdTitlePart = Regex.Replace(input, rule, m =>
            {
                count++;
                return m.Result(newValueRule);
            });
            return count > 0;
        }

        public void Dispose()
        {
            lock(lockObject)
            {
                DisposeFileWatcher();
            }
        }

        private void InitFileWatcher()
        {
            try
            {
                DisposeFileWatcher();
                fileWatcher = new CustomTitleFileWatcher(LocalRulesFilePath);
                fileWatcher.Changed += OnRulesFileChanged;
                fileWatcher.Start();
            }
            catch (Exception ex)
            {
                ApplicationLog.WriteError(ex);
            }
        }

        private void DisposeFileWatcher()
        {
            if (fileWatcher != null)
            {
                fileWatcher.Stop();
                fileWatcher.Changed -= OnRulesFileChanged;
                fileWatcher = null;
            }
        }

        private void OnRulesFileChanged(object sender, EventArgs e)
        {
            lock (lockObject)
            {
                rules = null;
            }
        }

        private static TitleRule[] ReadRules(string path)
        {
            try
            {
                string fileContent = "";
                IOHelper.PerformIOActionWithRetry(() =>
                {
                    if (File.Exists(path))
                    {
                        fileContent = File.ReadAllText(path, Encoding.UTF8);
                    }
                });
                return fileContent.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries).Where(line =>
                    !line.StartsWith("#")
                    && line.IndexOfAny(new char[] { '\t' }) > 0)
                    .Select(line =>
                {
                    var splittedLine = line.Split('\t');
                    return new TitleRule()
                    {
                        ProcessName = splittedLine[0].Trim(),
                        GroupPattern = splittedLine[1].Trim(),
                        NamePattern = GetRulePart(splittedLine, 2),
                        GroupReplacement = GetRulePart(splittedLine, 3),
                        NameReplacement = GetRulePart(splittedLine, 4)
                    };
                }).ToArray();
            }
            catch (Exception ex)
            {
                ApplicationLog.WriteError(ex);
            }

            return Array.Empty<TitleRule>();
        }

        private class TitleRule
        {
            public string ProcessName { get; set; }
            public string GroupPattern { get; set; }
            public string NamePattern { get; set; }
            public string GroupReplacement { get; set; }
            public string NameReplacement { get; set; }
        }

        internal static string GetRulePart(string[] columns, int index)
        {
            if (columns.Length <= index)
            {
                return null;
            }
            var part = columns[index]?.Trim();
            if (part == null
                || string.IsNullOrEmpty(part))
            {
                return null;
            }
            return part;
        }
    }
}
