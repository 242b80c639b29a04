// Stand-in for the host's COM helpers. This machine has no COM and no running desktop
// applications, so GetActiveObject fails as it does where the application is not installed;
// the property readers work by reflection, as they would on a COM object's IDispatch.
using System.Dynamic;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Finkit.ManicTime.Common.Win32.COM
{
    public static class MarshalEx
    {
        public static object GetActiveObject(string progId)
        {
            throw new COMException($"Invalid class string: {progId} (0x800401F3 (CO_E_CLASSSTRING))", unchecked((int)0x800401F3));
        }
    }

    public static class ReflectionDynamicWrapperExtension
    {
        public static dynamic AsDynamic(this object target) => new ReflectionDynamicWrapper(target);

        public static dynamic GetReflectProperty(object target) => new ReflectionDynamicWrapper(target);

        public static dynamic GetPropertyValue(this object target, string name) =>
            target.GetType().InvokeMember(name, BindingFlags.GetProperty, null, target, null);

        private class ReflectionDynamicWrapper(object target) : DynamicObject
        {
            public override bool TryGetMember(GetMemberBinder binder, out object result)
            {
                result = target.GetPropertyValue(binder.Name);
                return true;
            }
        }
    }
}
