// Stand-in for the host client's COM helpers. There is no running object table here.
using System.Dynamic;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Oblatix.CyveTor.Common.Win32.COM
{
    public static class MarshalEx
    {
        private const int MK_E_UNAVAILABLE = unchecked((int)0x800401E3);

        /// <summary>Gives the running instance of a COM server; none is running here.</summary>
        public static object GetActiveObject(string progId) =>
            throw new COMException("Operation unavailable (" + progId + ")", MK_E_UNAVAILABLE);
    }

    /// <summary>Reads members of a late-bound object through reflection.</summary>
    public class ReflectionDynamicWrapper : DynamicObject
    {
        private readonly object _instance;

        public ReflectionDynamicWrapper(object instance)
        {
            _instance = instance;
        }

        public override bool TryGetMember(GetMemberBinder binder, out object? result)
        {
            try
            {
                result = _instance.GetType().InvokeMember(binder.Name, BindingFlags.GetProperty, null, _instance, null);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                throw e.InnerException;
            }
            return true;
        }
    }

    public static class ReflectionDynamicWrapperExtension
    {
        public static dynamic AsDynamicWrapper(object instance) => new ReflectionDynamicWrapper(instance);
    }
}

namespace Oblatix.CyveTor.Common.Win32.Processes
{
    /// <summary>Process helpers of the host; the retrievers name only the namespace.</summary>
    public static class ProcessHelper
    {
    }
}
