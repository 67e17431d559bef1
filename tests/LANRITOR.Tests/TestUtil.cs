using System;
using System.Reflection;
using Xunit;

// The program's settings are one store shared by every instance, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LANRITOR.Tests
{
	/// <summary>Reaches the controls and handlers a user works through.</summary>
	internal static class Priv
	{
		private const BindingFlags Any = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;

		public static T Get<T>(object o, string field)
		{
			for (Type t = o.GetType(); t != null; t = t.BaseType)
			{
				FieldInfo f = t.GetField(field, Any);
				if (f != null)
					return (T)f.GetValue(o);
			}
			throw new MissingFieldException(o.GetType().Name, field);
		}

		public static object Call(object o, string method, params object[] args)
		{
			for (Type t = o.GetType(); t != null; t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(Any | BindingFlags.DeclaredOnly))
					if (m.Name == method && m.GetParameters().Length == args.Length)
						return m.Invoke(o, args);
			}
			throw new MissingMethodException(o.GetType().Name, method);
		}

		/// <summary>Raises a control's event handler as a click does.</summary>
		public static void Click(object o, string handler)
		{
			Call(o, handler, null, EventArgs.Empty);
		}
	}
}
