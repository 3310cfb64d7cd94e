// Where the stand-ins read their data: the folder named by the CYVETOR_STUB_DATA environment variable (default: the
// current folder).
namespace Stubs.Outside;

public static class StubData
{
    public static string PathOf(string fileName) =>
        System.IO.Path.Combine(System.Environment.GetEnvironmentVariable("CYVETOR_STUB_DATA") ?? ".", fileName);
}
