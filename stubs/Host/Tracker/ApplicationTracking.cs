// Stand-in for the CyveTor client's tracker: what it knows of the foreground application and what it asks plug-ins for.
using System;

namespace CyveTor.Client.Tracker.EventTracking.Publishers.ApplicationTracking
{
    public class ApplicationInfo
    {
        public string ProcessName { get; set; }
        public int? ProcessId { get; set; }
        public string WindowTitle { get; set; }
        public IntPtr WindowHandle { get; set; }
        public int? ProductMajorPart { get; set; }
    }

    public class ActiveProcess
    {
        public string ProcessName { get; set; }
        public int ProcessId { get; set; }
    }

    public class DocumentInfo
    {
        public string DocumentName { get; set; }
        public string DocumentGroupName { get; set; }
        public string DocumentType { get; set; }
        public string Title { get; set; }
    }

    public interface IApplicationStatusProvider
    {
        CyveTor.Client.Tracker.EventTracking.Handlers.StatusTracking.ApplicationStatus? GetApplicationStatus(ActiveProcess process, IntPtr windowHandle);
    }

    public interface IDocumentRetreiver
    {
        DocumentInfo GetDocument(ApplicationInfo application);
    }

    public enum DocumentCacheOption
    {
        Cache,
        ApplicationLevel,
        DiscardDocumentInfo
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class DocumentRetreiverAttribute : Attribute
    {
        public DocumentCacheOption DocumentCacheOption { get; set; }
        public int CallOrder { get; set; }
    }
}

namespace CyveTor.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking
{
    using CyveTor.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

    public abstract class DocumentRetreiverBase : IDocumentRetreiver
    {
        public DocumentInfo GetDocument(ApplicationInfo application)
            => CheckForProcess(application) ? GetDocumentInfo(application) : null;

        protected abstract bool CheckForProcess(ApplicationInfo application);

        protected abstract DocumentInfo GetDocumentInfo(ApplicationInfo application);
    }
}

namespace CyveTor.Client.Tracker.EventTracking.Handlers.StatusTracking
{

    public enum ApplicationStatus
    {
        Public,
        Private
    }

    public enum ApplicationStatusPriority
    {
        Low,
        Normal,
        High
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ApplicationStatusProviderAttribute : Attribute
    {
        public ApplicationStatusPriority ApplicationStatusPriority { get; set; }
    }
}
