using System;
using System.Collections.Generic;
using Model;
using DAL;
using BLL;
using System.Threading;
using Utils;

namespace BLL
{
	/// <summary>
	/// Singleton that owns the in-memory AD settings list. Every change is written through the DAL
	/// and then announced to other processes through a named event.
	/// </summary>
	public class ADInfoManager
	{
		public static ADInfoManager getInstance()
		{
			return m_soADInfoManager;
		}

		/// <summary>
		/// Created when the type loads, so getInstance never returns null. The list starts as null,
		/// so Load must run before any member that reads it.
		/// </summary>
		private static ADInfoManager m_soADInfoManager = new ADInfoManager();

		private static Mutex m_oMutex = new Mutex(false, "WG_SSO_MUITI_AD_CONFIG_MUTEX");
		/// <summary>
		/// Set after each write so a process waiting on this event can reload the settings file.
		/// </summary>
		private static NamedEvent m_oNameEvent = new NamedEvent("WG_SSO_MUITI_AD_CONFIG_MODIFIED_EVENT");

		private IADInfoDAL m_oADInfoDAL = new XmlDAL.ADInfoDAL();
		private IList<ADInfo> m_oADInfosList = null;
		private int m_iNextUid = 0;



		private ADInfoManager()
		{
		}

		// Property "ADInfosCount" //
		public int ADInfosCount
		{
			get { return m_oADInfosList.Count; }
		}


		// Property "Item" //
		public ADInfo this[int iIndex]
		{
			get { return m_oADInfosList[iIndex]; }
			set { m_oADInfosList[iIndex] = value; }
		}

		/// <summary>
		/// Returns false when the previous owner exited without releasing. WaitOne still grants
		/// ownership then, so callers release as normal.
		/// </summary>
		private bool MutexSafeWaitOne(Mutex mutex)
		{
			bool retVal = true;
			try
			{
				// Wait until it is safe to enter.
				mutex.WaitOne();
			}

			catch (AbandonedMutexException ex)
			{
				retVal = false;
				Log.log("An abandoned mutex detected in WaitOne. Details:{0}", ex.Message);
			}

			return retVal;
		}

		public void Add(ADInfo oADInfo)
		{
			// Domain names are compared case-insensitively and with surrounding spaces ignored, as
			// in FindADInfo(string).
			if (FindADInfo(oADInfo.DomainName) != null)
			{
				Log.log("BLL throw an exception when add AdInfo. Reason: Domain name has already exist.");
				throw new BllException(ExceptionType.AdInfoAlreadyExist);
			}
			
			// Wait until it is safe to enter.
			MutexSafeWaitOne(m_oMutex);
			try
			{
				// reloadAndSetNextUid reloads the list from the DAL, so it must run before the new entry is
				// added or the reload would drop it. Stored IDs 1, 4 and 2 give the new entry ID 5.
				reloadAndSetNextUid();
				oADInfo.ID = m_iNextUid;
				m_oADInfosList.Add(oADInfo);
				m_oADInfoDAL.Flush(m_oADInfosList);
			}
			finally
			{
				m_oMutex.ReleaseMutex();
			}

			m_oNameEvent.Set();
		}
		/// <summary>
		/// ID -1 is only a placeholder; Add overwrites it.
		/// </summary>
		public void Add(string szDomainName, string szIP, string szPort, string szSearchingDN, string szSearchingPwd)
		{
			ADInfo oADInfo = new ADInfo();
			oADInfo.ID = -1;
			oADInfo.DomainName = szDomainName;
			oADInfo.IP = szIP;
			oADInfo.Port = szPort;
			oADInfo.SearchingDN = szSearchingDN;
			oADInfo.SearchingPwd = szSearchingPwd;
			Add(oADInfo);
		}


		public void Update(ADInfo oADInfo)
		{
			// The entry is matched by ID, so the domain name itself can be changed here.
			ADInfo oldAdInfo = FindADInfo(oADInfo.ID);
			if (null == oldAdInfo)
			{
				Log.log("BLL throw an exception when update AdInfo. Reason: The specified AdInfo can not be found.");
				throw new BllException(ExceptionType.AdInfoNotFound);
			}
			
			// Wait until it is safe to enter.
			MutexSafeWaitOne(m_oMutex);
			try
			{
				// Fields are copied onto the stored object, so references obtained from the indexer
				// see the new values. NetbiosDomain and DnType are not copied and keep their stored
				// values.
				oldAdInfo.ID = oADInfo.ID;
				oldAdInfo.DomainName = oADInfo.DomainName;
				oldAdInfo.IP = oADInfo.IP;
				oldAdInfo.Port = oADInfo.Port;
				oldAdInfo.SearchingDN = oADInfo.SearchingDN;
				oldAdInfo.SearchingPwd = oADInfo.SearchingPwd;
				m_oADInfoDAL.Flush(m_oADInfosList);
			}
			finally
			{
				m_oMutex.ReleaseMutex();
			}

			m_oNameEvent.Set();
		}

		public void Delete(int iID)
		{
			ADInfo oAdInfo = FindADInfo(iID);
			if (null == oAdInfo)
			{
				Log.log("BLL throw an exception when delete AdInfo by ID. Reason: The specified AdInfo can not be found.");
				throw new BllException(ExceptionType.AdInfoNotFound);
			}
			
			// Wait until it is safe to enter.
			MutexSafeWaitOne(m_oMutex);
			try
			{
				m_oADInfosList.Remove(oAdInfo);
				m_oADInfoDAL.Flush(m_oADInfosList);
			}
			finally
			{
				m_oMutex.ReleaseMutex();
			}

			m_oNameEvent.Set();
		}

		public void Delete(string szDomainName)
		{
			ADInfo oAdInfo = FindADInfo(szDomainName);
			if (null == oAdInfo)
			{
				Log.log("BLL throw an exception when delete AdInfo by name. Reason: The specified AdInfo can not be found.");
				throw new BllException(ExceptionType.AdInfoNotFound);
			}
			
			// Wait until it is safe to enter.
			MutexSafeWaitOne(m_oMutex);
			try
			{
				m_oADInfosList.Remove(oAdInfo);
				m_oADInfoDAL.Flush(m_oADInfosList);
			}
			finally
			{
				m_oMutex.ReleaseMutex();
			}

			m_oNameEvent.Set();
		}

		public void clear()
		{
			// Wait until it is safe to enter.
			MutexSafeWaitOne(m_oMutex);
			try
			{
				m_oADInfosList.Clear();
				m_oADInfoDAL.Flush(m_oADInfosList);
			}
			finally
			{
				m_oMutex.ReleaseMutex();
			}

			m_oNameEvent.Set();
		}

		/// <summary>
		/// Replaces the whole list, so objects returned by earlier lookups no longer belong to it.
		/// </summary>
		public void Load()
		{
			try
			{
				m_oADInfosList = m_oADInfoDAL.Load();
			}
			catch (Exception ex)
			{
				Log.log("BLL catch an exception when load AdInfo from DB. Exception message: " + ex.Message);
				throw ex;
			}
		}
		public void Flush()
		{
			// Wait until it is safe to enter.
			MutexSafeWaitOne(m_oMutex);
			try
			{
				m_oADInfoDAL.Flush(m_oADInfosList);
			}
			finally
			{
				m_oMutex.ReleaseMutex();
			}

			m_oNameEvent.Set();
		}
		/// <summary>
		/// Writes the given list but leaves the in-memory list as it was, so later reads still see
		/// the old entries.
		/// </summary>
		public void Flush(List<ADInfo> oAdInfoList)
		{
			// Wait until it is safe to enter.
			MutexSafeWaitOne(m_oMutex);
			try
			{
				m_oADInfoDAL.Flush(oAdInfoList);
			}
			finally
			{
				m_oMutex.ReleaseMutex();
			}

			m_oNameEvent.Set();
		}

		public ADInfo FindADInfo(int iID)
		{
			foreach (ADInfo oAdInfo in m_oADInfosList)
			{
				if (oAdInfo.ID == iID)
					return oAdInfo;
			}
			return null;
		}


		public ADInfo FindADInfo(string szDomainName)
		{
			foreach (ADInfo oADInfo in m_oADInfosList)
			{
				// Both sides are upper-cased and trimmed, so "corp.local " matches "CORP.LOCAL". A
				// null name on either side throws.
				if (oADInfo.DomainName.ToUpper().Trim() == szDomainName.ToUpper().Trim())
				{
					return oADInfo;
				}
			}
			return null;
		}
		/// <summary>
		/// The next ID is one above the highest stored ID, or 1 for an empty list. IDs freed by
		/// deletes are not reused unless they were the highest.
		/// </summary>
		private void reloadAndSetNextUid()
		{
			m_iNextUid = 0;
			Load();
			foreach (ADInfo oADInfo in m_oADInfosList)
			{
				if (m_iNextUid < oADInfo.ID)
				{
					m_iNextUid = oADInfo.ID;
				}
			}
			m_iNextUid++;
		}
	}
}
