/*
 * Reads and writes typed values on a COM parameter object by numeric id. Each getter swallows any
 * exception and returns a default (0, Guid.Empty or null), while each setter lets exceptions reach
 * the caller.
 */
using System;
using Interop.TaldeVel;

namespace WELTETIX.TV.PvrManager
{
	internal struct IGetSetParamDispWrapper
	{
		public IGetSetParamDispWrapper(object gsp)
		{
			// Throws InvalidCastException if the object does not implement IGetSetParamDisp. A
			// default-constructed struct leaves m null, so its getters return defaults and its
			// setters throw.
			m = (IGetSetParamDisp)gsp;
		}

		public double GetDouble(int id) 
		{
			double val = 0;
			try
			{
				m.GetDoubleParam(id, ref val);
			}
			catch { }
			return val;
		}

		public void SetDouble(int id, double val) 
		{
			m.SetDoubleParam(id, val);	
		}

		public Guid GetGuid(int id) 
		{
			Guid val = Guid.Empty;
			try
			{
				m.GetGuidParam(id, ref val);
			}
			catch
			{}
			return val;
		}
		
		public void SetGuid(int id, ref Guid val) 
		{
			m.SetGuidParam(id, ref val);	
		}
		
		public int GetLong(int id) 
		{
			int val = 0;
			try
			{
				m.GetLongParam(id, ref val);
			}
			catch
			{}
			return val;
		}
		
		public void SetLong(int id, int val) 
		{
			m.SetLongParam(id, val);	
		}
		
		public object GetObject(int id) 
		{
			object val = null;
			try
			{
				m.GetObjectParam(id, ref val);
			}
			catch
			{}
			return val;
		}
		
		public void SetObject(int id, object val) 
		{
			m.SetObjectParam(id, val);	
		}
		
		public string GetString(int id) 
		{
			string val = null;
			try
			{
				m.GetStringParam(id, ref val);
			}
			catch
			{}
			return val;
		}
		
		public void SetString(int id, string val) 
		{
			m.SetStringParam(id, val);	
		}

		private IGetSetParamDisp m;
	}
}
