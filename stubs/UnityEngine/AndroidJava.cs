// Stand-in for Unity's Android Java bridge: there is no Java here; calls are printed and answer defaults.
using System;

namespace UnityEngine
{
	public class AndroidJavaObject : IDisposable
	{
		private readonly string m_className;

		public AndroidJavaObject(string className, params object[] args)
		{
			m_className = className;
		}

		public void Call(string methodName, params object[] args) { Print(methodName, args); }

		public T Call<T>(string methodName, params object[] args)
		{
			Print(methodName, args);
			return default(T);
		}

		public void CallStatic(string methodName, params object[] args) { Print(methodName, args); }

		public T CallStatic<T>(string methodName, params object[] args)
		{
			Print(methodName, args);
			return default(T);
		}

		public T Get<T>(string fieldName) { return default(T); }
		public T GetStatic<T>(string fieldName) { return default(T); }

		public void Dispose() { }

		private void Print(string methodName, object[] args)
		{
			Console.Error.WriteLine("Android call " + m_className + "." + methodName + "(" + string.Join(", ", args) + ")");
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}
}
