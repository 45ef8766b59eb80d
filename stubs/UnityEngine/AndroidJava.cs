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

		public void CallStatic(string methodName, params object[] args)
		{
			Console.Error.WriteLine("Android call " + m_className + "." + methodName + "(" + string.Join(", ", args) + ")");
		}

		public void Dispose() { }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}
}
