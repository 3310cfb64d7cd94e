// Stand-in for the CyveTor client's COM helper. This machine has no COM: a program reached through COM is found as a
// loaded class whose [ProgId] names it (stand-ins in stubs/Outside); where none is loaded, the program isn't running.
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Oblatix.CyveTor.Common.Win32.COM;

public static class MarshalEx
{
    private const int MK_E_UNAVAILABLE = unchecked((int)0x800401E3);

    public static object GetActiveObject(string progId)
    {
        var type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(LoadableTypes)
            .FirstOrDefault(t => t.GetCustomAttributes(typeof(ProgIdAttribute), false).OfType<ProgIdAttribute>().Any(p => p.Value == progId));
        return type != null ? Activator.CreateInstance(type) : throw new COMException($"{progId} is not running", MK_E_UNAVAILABLE);
    }

    private static Type[] LoadableTypes(Assembly assembly)
    {
        try
        {
            return assembly.GetTypes();
        }
        catch (ReflectionTypeLoadException ex)
        {
            return ex.Types.Where(t => t != null).ToArray();
        }
    }
}
