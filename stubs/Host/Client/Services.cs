// Stand-in for CyveTor client services that the Exchange part is handed: password protection of stored options and
// the message client that saves timelines.
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Plugins.Timelines;

namespace Oblatix.CyveTor.Common.Servers.Repositories
{
    public interface IPE
    {
        string Decrypt(string protectedText);
    }

    /// <summary>The host's password protection is not rebuilt: stored passwords are kept as given.</summary>
    public class PE : IPE
    {
        public string Decrypt(string protectedText) => protectedText;
    }
}

namespace Oblatix.CyveTor.Client.Timelines.Messaging
{
    public class SavedTimeline
    {
        public object Timestamp { get; set; }
    }

    /// <summary>Saves a timeline: here it only gives it a new timestamp.</summary>
    public class TimelinesMessageClient
    {
        public Task<SavedTimeline> SaveTimeline(Timeline timeline, CancellationToken cancellationToken) =>
            Task.FromResult(new SavedTimeline { Timestamp = System.DateTime.UtcNow.Ticks });
    }
}
