// Stand-in for the JumpList library (JumpList.Automatic, not served here): an automatic jump list read from a plain
// text file, one recent file's path a line, the most recent first.
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace JumpList.Automatic;

public class AutomaticDestination
{
    public AutomaticDestination(byte[] rawBytes, string sourceFile)
    {
        SourceFile = sourceFile;
        DestListEntries = Encoding.UTF8.GetString(rawBytes).Split('\n')
            .Select(l => l.Trim()).Where(l => l.Length > 0).Select(l => new DestListEntry { Path = l }).ToList();
    }

    public string SourceFile { get; }

    public List<DestListEntry> DestListEntries { get; }
}

public class DestListEntry
{
    public string Path { get; set; }
}
