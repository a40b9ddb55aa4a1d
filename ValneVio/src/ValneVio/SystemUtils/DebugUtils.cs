/*
 * Reads the call stack: GetCurrentMethodName gives the name of the method calling it (frame 1),
 * and GetMyCallingMethod gives that caller's caller as Type.Method (frame 2).
 */
using System.Diagnostics;
using System.Reflection;


namespace ValneVio.SystemUtils
{
	public static class DebugUtils
	{
        public static string GetCurrentMethodName()
        {
            StackTrace st = new StackTrace();
            StackFrame sf = st.GetFrame(1);

            return sf.GetMethod().Name;
        }

        public static string GetMyCallingMethod()
        {
            StackTrace st = new StackTrace();
            MethodBase sf = st.GetFrame(2).GetMethod();
 
            return sf.ReflectedType.Name + "." + sf.Name;
        }
    }
}
