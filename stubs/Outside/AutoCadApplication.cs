// Stand-in for AutoCAD's "AutoCAD.Application" COM object, which this machine lacks: the drawing open in it comes from
// autocad.json in the stand-ins' data folder, e.g. {"ActiveDocument": "/drawings/plan.dwg", "BusyAnswers": 2}.
// While BusyAnswers is above 0, a call is answered "busy, retry later" as AutoCAD does, and the count goes down by one.
using System.IO;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Stubs.Outside;

[ProgId("AutoCAD.Application")]
public class AutoCadApplication
{
    private const int RPC_E_SERVERCALL_RETRYLATER = unchecked((int)0x8001010A);

    public AutoCadDocument ActiveDocument
    {
        get
        {
            var file = StubData.PathOf("autocad.json");
            var data = JsonNode.Parse(File.ReadAllText(file))!.AsObject();
            var busy = (int?)data["BusyAnswers"] ?? 0;
            if (busy > 0)
            {
                data["BusyAnswers"] = busy - 1;
                File.WriteAllText(file, data.ToJsonString());
                throw new COMException("Call was rejected by callee.", RPC_E_SERVERCALL_RETRYLATER);
            }

            return new AutoCadDocument { FullName = (string)data["ActiveDocument"] };
        }
    }
}

public class AutoCadDocument
{
    public string FullName { get; set; }
}
