using System;
using System.Reflection;
using System.Threading;

namespace MultiStrategy.Tests
{
    /// <summary>
    /// Reaches Form1's private members the way the designer and the form's own code do.
    /// </summary>
    static class FormHelper
    {
        const BindingFlags All = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        public static T Get<T>(this object o, string name)
        {
            return (T)o.GetType().GetField(name, All).GetValue(o);
        }

        public static void Set(this object o, string name, object value)
        {
            o.GetType().GetField(name, All).SetValue(o, value);
        }

        public static object Call(this object o, string name, params object[] args)
        {
            try
            {
                return o.GetType().GetMethod(name, All).Invoke(o, args);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }

        public static void SetStatic(Type t, string name, object value)
        {
            t.GetField(name, All).SetValue(null, value);
        }

        /// <summary>Waits until the condition holds, running the form's queued work meanwhile; fails after the timeout.</summary>
        public static void WaitFor(Func<bool> done, int ms = 20000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            while (!done())
            {
                if (DateTime.Now > end) throw new TimeoutException();
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(10);
            }
        }
    }
}
