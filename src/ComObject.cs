/*
 * Wraps an automation object made from a ProgID and reaches its members by name through
 * reflection. A member that returns an object is wrapped in a new ComObject, so an object model is
 * walked one call at a time. Each wrapper is disposed to release its own reference.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Concevis.Office
{
	/// <summary>
	/// Late-bound access to an automation object through Type.InvokeMember.
	/// </summary>
	public class ComObject : IDisposable
	{
		private object m_object;

		public ComObject(string sProgId)
			: this(Microsoft.VisualBasic.Interaction.CreateObject(sProgId, string.Empty))
		{
		}

		private ComObject(object obj)
		{
			m_object = obj;
		}

		private object Invoke(string sName, BindingFlags flags, object[] args)
		{
			// Binds by name against the object's runtime type, which for a COM object goes through
			// IDispatch.
			return m_object.GetType().InvokeMember(sName, flags, null, m_object, args);
		}

		public object GetProperty(string sName, params object[] args)
		{
			return Invoke(sName, BindingFlags.GetProperty, args);
		}

		/// <summary>
		/// The last argument is the value; any before it are the property's own arguments.
		/// </summary>
		public void SetProperty(string sName, params object[] args)
		{
			Invoke(sName, BindingFlags.SetProperty, args);
		}

		public object InvokeFunction(string sName, params object[] args)
		{
			return Invoke(sName, BindingFlags.InvokeMethod, args);
		}

		public ComObject GetObjectReturningProperty(string sName, params object[] args)
		{
			return new ComObject(GetProperty(sName, args));
		}

		public ComObject InvokeObjectReturningFunction(string sName, params object[] args)
		{
			return new ComObject(InvokeFunction(sName, args));
		}

		public void Dispose()
		{
			// Releases the object only if it is a COM object, then clears the reference, so a
			// second Dispose does nothing.
			if (m_object != null && Marshal.IsComObject(m_object))
			{
				Marshal.ReleaseComObject(m_object);
			}
			m_object = null;
		}
	}
}
