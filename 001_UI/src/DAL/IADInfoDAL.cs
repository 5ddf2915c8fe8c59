/*
 * Storage contract for directory server entries; ADInfoManager calls only Load and Flush, which
 * move the whole list.
 */
using System.Collections.Generic;
using Model;
using DAL;
using Utils;
using UI.Properties;
using des_namespace;

namespace DAL
{
	public interface IADInfoDAL
	{
		IList<ADInfo> Load();
		void Flush(IList<ADInfo> oAdInfos);
		void Add(ADInfo oADInfo);
		void Edit(string strDomainName, ADInfo oNewAdInfo);
		void Delete(string strDomainName);
	}
}
